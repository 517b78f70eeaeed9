/*
 * Discovery record for an organization instance; WebApiUrl trims trailing slashes from ApiUrl and
 * appends the Web API path, so "base/" becomes "base/api/data/v8.0/", and it returns null when
 * ApiUrl is null.
 */
using System;

namespace Talnerex.SEM.Synchronization.Discovery
{
	public sealed class Organization
	{
		public Guid Id { get; set; }
		public string UniqueName { get; set; }
		public string FriendlyName { get; set; }
		public string Url { get; set; }
		public string ApiUrl { get; set; }
		public Guid? CRMBusinessUnitId { get; set; }

		public String WebApiUrl
		{
			get
			{
				if (this.ApiUrl == null)
					return null;
				return String.Format("{0}/api/data/v8.0/", this.ApiUrl.TrimEnd(new Char[] { '/' }));
			}
		}
	}
}
