using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Newtonsoft.Json;
using Talnerex.SEM.Synchronization.Extensions;

namespace Talnerex.SEM.Synchronization.OData
{
	/// <summary>
	/// POSTs the mapped fields of Content, with its writable collections as a deep insert and its
	/// associations as binds, to its collection. Content must be of a registered type.
	/// </summary>
	public sealed class ODataCreateEntity : ODataMessage
	{
		#region Fields
		private readonly object content;
		#endregion

		#region Constructor
		public ODataCreateEntity(object content)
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

			var request = await base.ComposeAsync(uriBuilder.Uri);
			request.Method = "POST";
			request.ContentType = "application/json";

			// Serialize
			var serializer = new JsonSerializer();
			serializer.SetOperationSettings();

			using (var stream = await request.GetRequestStreamAsync())
			{
				var streamWriter = new StreamWriter(stream);
				var writer = new JsonTextWriter(streamWriter);
				serializer.Serialize(writer, this.Content);
				streamWriter.Flush();
			}

			return request;
		}

		/// <summary>
		/// A create succeeds with 204 No Content; a record that exists already gives 412.
		/// </summary>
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
