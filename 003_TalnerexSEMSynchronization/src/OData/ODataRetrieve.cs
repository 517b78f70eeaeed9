using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Newtonsoft.Json;
using Talnerex.SEM.Synchronization.Extensions;

namespace Talnerex.SEM.Synchronization.OData
{
	/// <summary>
	/// Sends a request to OData to retrieve only the entity.
	/// </summary>
	public sealed class ODataRetrieve<T> : ODataMessage
	{
		#region Fields
		private readonly System.Guid id;
		private T response;
		#endregion

		#region Constructor
		public ODataRetrieve(System.Guid id)
		{
			this.id = id;
		}
		#endregion

		#region Properties
		public System.Guid Id
		{
			get
			{
				return this.id;
			}
		}

		public T Response
		{
			get
			{
				return this.response;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Builds &lt;root&gt;/&lt;Collection&gt;(&lt;Id&gt;) and, when read-only collections are
		/// mapped, a $expand of their OData names joined by commas, so related rows arrive in the
		/// same response.
		/// </summary>
		internal override Task<HttpWebRequest> ComposeAsync(System.Uri uri)
		{
			var mapping = Mapper.GetMapping<T>();

			var uriBuilder = new System.UriBuilder(uri);

			// Include the root path
			uriBuilder.Path += (!uriBuilder.Path.EndsWith("/")) ? "/" : string.Empty;

			// Entity
			uriBuilder.Path += mapping.Collection;

			// Id
			uriBuilder.Path += string.Format("({0})", this.Id);

			// Expand
			if (mapping.ReadOnlyCollections != null)
			{
				// The aggregate only adds a comma once something has been collected: two
				// collections mapped to "a" and "b" give "$expand=a,b", with no leading comma.
				uriBuilder.Query += string.Format("$expand={0}", mapping.ReadOnlyCollections.Aggregate(string.Empty, (s, e) =>
				{
					if (!string.IsNullOrEmpty(s))
					{
						s += ",";
					}

					s += e.Value;

					return s;
				}));
			}

			return base.ComposeAsync(uriBuilder.Uri);
		}

		internal override bool IsExpectedResponse(HttpStatusCode statusCode)
		{
			return statusCode == HttpStatusCode.OK;
		}

		/// <summary>
		/// Response stays at its default until this task completes; only a 200 OK response reaches
		/// here.
		/// </summary>
		internal override Task ReceiveAsync(HttpWebResponse webResponse)
		{
			return Task.Factory.StartNew(
				() =>
				{
					// Deserialize
					var serializer = new JsonSerializer();
					serializer.SetQuerySettings();

					var reader = new JsonTextReader(new StreamReader(webResponse.GetResponseStream()));
					this.response = serializer.Deserialize<T>(reader);
				});
		}
		#endregion
	}
}
