/*
 * Builds the call path from the function name and the parameter keys and sends it as a plain GET
 * through the base ComposeAsync. On a 200 reply, a worker task deserializes the whole JSON body
 * into Response, so Response stays default until ReceiveAsync has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Talnerex.SEM.Synchronization.Extensions;

namespace Talnerex.SEM.Synchronization.OData
{
	/// <summary>
	/// Calls an unbound OData function, GET &lt;root&gt;/&lt;name&gt;(), and reads its result,
	/// the JSON root object, as T. Parameters are OData literals, passed as aliases:
	/// &lt;name&gt;(p=@p)?@p=&lt;literal&gt;.
	/// </summary>
	public class ODataFunction<T> : ODataMessage
	{
		#region Fields
		private readonly string functionName;
		private readonly IDictionary<string, string> parameters;
		private T response;
		#endregion

		#region Constructor
		public ODataFunction(string functionName, IDictionary<string, string> parameters)
		{
			this.functionName = functionName;
			this.parameters = parameters;
		}
		#endregion

		#region Properties
		public T Response
		{
			get
			{
				return this.response;
			}
		}
		#endregion

		#region Methods
		internal override Task<HttpWebRequest> ComposeAsync(Uri uri)
		{
			var uriBuilder = new UriBuilder(uri);
			uriBuilder.Path += (!uriBuilder.Path.EndsWith("/", StringComparison.Ordinal)) ? "/" : string.Empty;

			// A null or empty dictionary gives just name(), with no query string.
			if (this.parameters == null || !this.parameters.Any())
			{
				uriBuilder.Path += string.Format("{0}()", this.functionName);
			}
			else
			{
				// Each key appears twice, once in the call and once as an alias in the query: for
				// f with {x: 5}, the path gets f(x=@x) and the query @x=5. Only the values are
				// escaped, so keys must already be URI-safe names.
				uriBuilder.Path += string.Format("{0}({1})", this.functionName, string.Join(",", this.parameters.Keys.Select(k => string.Format("{0}=@{0}", k))));
				uriBuilder.Query = string.Join("&", this.parameters.Select(p => string.Format("@{0}={1}", p.Key, Uri.EscapeDataString(p.Value))));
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
					this.response = serializer.Deserialize<T>(reader);
				});
		}
		#endregion
	}
}
