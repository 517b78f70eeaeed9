/*
 * Binds the pagenumber, pagingcookie and istracking attributes of an XML cookie element through
 * XmlSerializer. Setting Cookie URL-decodes the value and then unescapes it once more, and a null
 * value is stored unchanged.
 */
using System;
using System.Net;
using System.Xml.Serialization;

namespace Talnerex.SEM.Synchronization.OData {
	[XmlRoot (ElementName = "cookie", Namespace = "")]
	public sealed class PagingCookie {
		[XmlAttribute (AttributeName = "pagenumber")]
		public int PageNumber {
			get;
			set;
		}

		string cookie;
		[XmlAttribute (AttributeName = "pagingcookie")]
		public string Cookie {
			get {
				return cookie;
			}
			set {
				if(value == null)
				{
					cookie = value;
					return;
				}

				this.cookie = Uri.UnescapeDataString(WebUtility.UrlDecode(value));
			}
		}

		[XmlAttribute (AttributeName = "istracking")]
		public string IsTracking {
			get;
			set;
		}

		public PagingCookie ()
		{
		}
	}
}
