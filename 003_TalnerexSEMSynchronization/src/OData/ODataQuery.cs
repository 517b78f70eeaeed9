/*
 * Fetches one page of the collection mapped for T. The first request is built from the base
 * address, the collection and an escaped $filter; a later one goes straight to the server's next
 * link. ReceiveAsync reads value and @odata.nextLink on a worker task, so Response and
 * ContinuationToken are set only after the reply has been read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Newtonsoft.Json;
using Talnerex.SEM.Synchronization.Extensions;

namespace Talnerex.SEM.Synchronization.OData
{
	/// <summary>
	/// Queries the mapped collection with an optional $filter. After each page, ContinuationToken
	/// holds the next page link; pass it to the string constructor to fetch that page.
	/// </summary>
	public sealed class ODataQuery<T> : ODataMessage
	{
		#region Fields
		private readonly Uri continuationTokenUri;
		private IList<T> response;
		private string continuationToken;
		#endregion

		#region Constructors
		public ODataQuery()
		{
		}

		public ODataQuery(string continuationToken)
		{
			// new Uri throws on a null, relative or malformed link, so only a token taken from an
			// earlier ContinuationToken fits here.
			this.continuationTokenUri = new Uri(continuationToken);
		}
		#endregion

		#region Properties
		public string Filter { get; set; }

		public IList<T> Response
		{
			get
			{
				return this.response;
			}
		}

		public string ContinuationToken
		{
			get
			{
				return this.continuationToken;
			}
		}
		#endregion

		#region Methods
		internal override Task<HttpWebRequest> ComposeAsync(Uri uri)
		{
			// The continuation link already holds the collection and the query.
			if (this.continuationTokenUri != null)
			{
				// Both Filter and the base address passed in are ignored on this path.
				return base.ComposeAsync(this.continuationTokenUri);
			}

			var mapping = Mapper.GetMapping<T>();

			var uriBuilder = new UriBuilder(uri);
			uriBuilder.Path += (!uriBuilder.Path.EndsWith("/", StringComparison.Ordinal)) ? "/" : string.Empty;
			uriBuilder.Path += mapping.Collection;

			// A Filter of statecode eq 0 gives the query $filter=statecode%20eq%200; with no
			// Filter, no query is added at all.
			if (!string.IsNullOrEmpty(this.Filter))
			{
				uriBuilder.Query = string.Format("$filter={0}", Uri.EscapeDataString(this.Filter));
			}

			return base.ComposeAsync(uriBuilder.Uri);
		}

		internal override bool IsExpectedResponse(HttpStatusCode statusCode)
		{
			return statusCode == HttpStatusCode.OK;
		}

		internal override Task ReceiveAsync(HttpWebResponse webResponse)
		{
			return Task.Factory.StartNew(
				() =>
				{
					var serializer = new JsonSerializer();
					serializer.SetQuerySettings();

					var reader = new JsonTextReader(new StreamReader(webResponse.GetResponseStream()));

					var oDataQueryResponse = serializer.Deserialize<ODataQueryResponse<T>>(reader);
					this.response = oDataQueryResponse.Value;
					// The next link is absent on the last page, which leaves ContinuationToken
					// null.
					this.continuationToken = oDataQueryResponse.ContinuationToken;
				});
		}
		#endregion
	}
}
