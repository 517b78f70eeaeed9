/*
 * Runs a saved user query against T's mapped OData collection and reads back one page of results
 * plus a continuation token. A fresh instance builds <root>/<Collection>?userQuery=<UserQueryId>.
 * An instance built with a continuation token sends the request straight to that token's URI and
 * skips the mapping lookup. Once ReceiveAsync completes, Response holds the page and
 * ContinuationToken holds the string that the token constructor accepts for the following request.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Newtonsoft.Json;
using Talnerex.SEM.Synchronization.Extensions;
using System.Collections.Generic;

namespace Talnerex.SEM.Synchronization.OData
{
	public sealed class ODataUserQuery<T> : ODataMessage
	{
		#region Fields
		private Uri continuationTokenUri;
		private IList<T> response;
		private string continuationToken;
		#endregion

		#region Constructors
		public ODataUserQuery()
		{
		}

		public ODataUserQuery(string continuationToken)
		{
			// The token must be an absolute URI string, because new Uri throws on a malformed or
			// relative one.
			this.continuationTokenUri = new Uri(continuationToken);
		}
		#endregion

		#region Properties
		public System.Guid UserQueryId { get; set; }
		#endregion

		#region Methods
		internal override async Task<HttpWebRequest> ComposeAsync(Uri uri)
		{
			// If the continuation token exists, then return the custom URI.
			if (this.continuationTokenUri != null)
			{
				return await base.ComposeAsync(this.continuationTokenUri);
			}

			// Otherwise proceed normally.
			var mapping = Mapper.GetMapping<T>();

			var uriBuilder = new UriBuilder(uri);

			uriBuilder.Path += (!uriBuilder.Path.EndsWith("/", StringComparison.Ordinal)) ? "/" : string.Empty;
			uriBuilder.Path += mapping.Collection;

			// Query is assigned, not appended, so any query already on the base uri is replaced.
			uriBuilder.Query = string.Format("userQuery={0}", UserQueryId);

			return await base.ComposeAsync(uriBuilder.Uri);
		}

		internal override bool IsExpectedResponse(HttpStatusCode statusCode)
		{
			return statusCode == HttpStatusCode.OK;
		}

		internal override async Task ReceiveAsync(HttpWebResponse webResponse)
		{
			await Task.Factory.StartNew(
				() =>
				{
					// Deserializer
					var serializer = new JsonSerializer();
					serializer.SetQuerySettings();

					var reader = new JsonTextReader(new StreamReader(webResponse.GetResponseStream()));

					// Deserialize the response and assign the value as a list.
					var oDataQueryResponse = serializer.Deserialize<ODataQueryResponse<T>>(reader);
					// Both fields are set inside the started task, so read Response and
					// ContinuationToken only after the task from ReceiveAsync has completed.
					this.response = oDataQueryResponse.Value;

					// Check if a continuation token has been set.
					this.continuationToken = oDataQueryResponse.ContinuationToken;
				});
		}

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
	}
}
