/*
 * Removes one record: ComposeAsync appends the mapped collection and the entity key to the base
 * address, turns the base GET into a DELETE with no body, and only 204 counts as success.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.OData.Mappings;

namespace Talnerex.SEM.Synchronization.OData
{
	/// <summary>
	/// DELETEs the record of Content, found by its collection and Id. Content must be of a
	/// registered type and must implement IEntity.
	/// </summary>
	public sealed class ODataDeleteEntity : ODataMessage
	{
		#region Fields
		private readonly object content;
		#endregion

		#region Constructor
		public ODataDeleteEntity(object content)
		{
			this.content = content;
		}
		#endregion

		#region Properties
		public object Content
		{
			get
			{
				return this.content;
			}
		}
		#endregion

		#region Methods
		internal override async Task<HttpWebRequest> ComposeAsync(Uri uri)
		{
			var mapping = Mapper.GetMapping(this.Content.GetType());

			var uriBuilder = new UriBuilder(uri);
			uriBuilder.Path += (!uriBuilder.Path.EndsWith("/")) ? "/" : string.Empty;
			uriBuilder.Path += mapping.Collection;
			// Format P wraps the Guid in parentheses, giving the OData key form, so the path ends
			// in the collection name followed by (<guid>); a Content that is not an IEntity fails
			// this cast with InvalidCastException.
			uriBuilder.Path += ((IEntity)this.Content).Id.ToString("P");

			var request = await base.ComposeAsync(uriBuilder.Uri);
			request.Method = "DELETE";

			return request;
		}

		internal override bool IsExpectedResponse(HttpStatusCode statusCode)
		{
			return statusCode == HttpStatusCode.NoContent;
		}

		internal override Task ReceiveAsync(HttpWebResponse webResponse)
		{
			return Task.FromResult(0);
		}
		#endregion
	}
}
