using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Newtonsoft.Json;
using Talnerex.SEM.Synchronization.Extensions;

namespace Talnerex.SEM.Synchronization.OData
{
	/// <summary>
	/// Runs a FetchXML query against the mapped collection. When the server reports more records,
	/// PagingCookie holds its paging cookie; pass it with the next page number to the second
	/// constructor to fetch that page. On the last page PagingCookie is null.
	/// </summary>
	public sealed class ODataFetchXml<T> : ODataMessage
	{
		#region Fields
		private readonly PagingCookie cookie;
		private readonly int page;
		private IList<T> response;
		private PagingCookie pagingCookie;
		#endregion

		#region Constructors
		public ODataFetchXml()
		{
		}

		public ODataFetchXml(PagingCookie cookie, int page)
		{
			this.cookie = cookie;
			this.page = page;
		}
		#endregion

		#region Properties
		public string FetchXml { get; set; }

		public IList<T> Response
		{
			get
			{
				return this.response;
			}
		}

		public PagingCookie PagingCookie
		{
			get
			{
				return this.pagingCookie;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Builds &lt;root&gt;/&lt;Collection&gt;?fetchXml=... . A follow-up page sets the page
		/// number and the paging cookie on the fetch element.
		/// </summary>
		internal override async Task<HttpWebRequest> ComposeAsync(Uri uri)
		{
			var mapping = Mapper.GetMapping<T>();

			var fetchXml = this.FetchXml;
			if (this.cookie != null)
			{
				var fetch = XElement.Parse(fetchXml);
				fetch.SetAttributeValue("page", this.page);
				fetch.SetAttributeValue("paging-cookie", this.cookie.Cookie);
				fetchXml = fetch.ToString(SaveOptions.DisableFormatting);
			}

			var uriBuilder = new UriBuilder(uri);
			uriBuilder.Path += (!uriBuilder.Path.EndsWith("/", StringComparison.Ordinal)) ? "/" : string.Empty;
			uriBuilder.Path += mapping.Collection;
			uriBuilder.Query = string.Format("fetchXml={0}", Uri.EscapeDataString(fetchXml));

			var request = await base.ComposeAsync(uriBuilder.Uri);
			request.Headers["Prefer"] = "odata.include-annotations=\"Microsoft.Dynamics.CRM.fetchxmlpagingcookie,Microsoft.Dynamics.CRM.morerecords\"";

			return request;
		}

		internal override bool IsExpectedResponse(HttpStatusCode statusCode)
		{
			return statusCode == HttpStatusCode.OK;
		}

		internal override Task ReceiveAsync(HttpWebResponse webResponse)
		{
			return Task.Factory.StartNew(() => this.ReadResponse(webResponse.GetResponseStream()));
		}

		/// <summary>
		/// Reads the records through the mapping and, when more records follow, the paging cookie.
		/// </summary>
		internal void ReadResponse(Stream stream)
		{
			var serializer = new JsonSerializer();
			serializer.SetQuerySettings();

			var reader = new JsonTextReader(new StreamReader(stream));
			var fetchXmlResponse = serializer.Deserialize<ODataFetchXmlResponse>(reader);
			this.response = fetchXmlResponse.Value;

			this.pagingCookie = null;
			if (fetchXmlResponse.MoreRecords && !string.IsNullOrEmpty(fetchXmlResponse.PagingCookie))
			{
				var cookieSerializer = new XmlSerializer(typeof(PagingCookie));
				this.pagingCookie = (PagingCookie)cookieSerializer.Deserialize(new StringReader(fetchXmlResponse.PagingCookie));
			}
		}
		#endregion

		/// <summary>
		/// One page of a FetchXML query with its paging annotations.
		/// </summary>
		[IgnoreMapping]
		private sealed class ODataFetchXmlResponse
		{
			[JsonProperty("value")]
			public IList<T> Value { get; set; }

			[JsonProperty("@Microsoft.Dynamics.CRM.fetchxmlpagingcookie")]
			public string PagingCookie { get; set; }

			[JsonProperty("@Microsoft.Dynamics.CRM.morerecords")]
			public bool MoreRecords { get; set; }
		}
	}
}
