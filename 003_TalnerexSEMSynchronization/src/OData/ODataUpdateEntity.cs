/*
 * Sends one entity to OData as a PATCH. The URL is the mapped collection of the content's runtime
 * type followed by its Id. The body is the entity serialized as JSON with operation settings. Only
 * a 204 No Content counts as success, and the response body is not read.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Newtonsoft.Json;
using Talnerex.SEM.Synchronization.Extensions;

namespace Talnerex.SEM.Synchronization.OData
{
	public sealed class ODataUpdateEntity : ODataMessage
	{
		#region Fields
		private readonly object content;
		#endregion

		#region Constructor
		public ODataUpdateEntity(object content)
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
			// Content must implement IEntity. The "P" format wraps the Id in parentheses, giving
			// <root>/<Collection>(<id>).
			uriBuilder.Path += ((IEntity)this.Content).Id.ToString("P");

			var request = await base.ComposeAsync(uriBuilder.Uri);
			request.Method = "PATCH";
			request.ContentType = "application/json";

			// Serialize
			var serializer = new JsonSerializer();
			serializer.SetOperationSettings();

			using (var stream = await request.GetRequestStreamAsync())
			{
				var streamWriter = new StreamWriter(stream);
				var writer = new JsonTextWriter(streamWriter);
				serializer.Serialize(writer, this.Content); 
				// Flushing before the using block closes the stream pushes the buffered JSON into
				// the request body, and without it that JSON would be lost.
				streamWriter.Flush();
			}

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
