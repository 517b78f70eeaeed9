using System;
using System.Net;
using System.Threading.Tasks;
using Talnerex.SEM.Platform;

namespace Talnerex.SEM.Synchronization.OData
{
	/// <summary>
	/// One OData request and its result. ODataClient sets the authentication source and the
	/// resource before composing, so every request carries the bearer token.
	/// </summary>
	public abstract class ODataMessage
	{
		#region Properties
		internal IAuthenticationService AuthenticationService { get; set; }

		/// <summary>
		/// The resource the token is asked for: the client's base address.
		/// </summary>
		internal Uri Resource { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Builds a GET request for exactly the given uri, with the OData headers, decompression of
		/// gzip and deflate responses, and the bearer token. Subclasses change the method and
		/// write their body afterwards.
		/// </summary>
		internal virtual async Task<HttpWebRequest> ComposeAsync(Uri uri)
		{
			var request = WebRequest.CreateHttp(uri);
			request.Accept = "application/json";
			request.Headers["OData-MaxVersion"] = "4.0";
			request.Headers["OData-Version"] = "4.0";
			request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

			if (this.AuthenticationService != null)
			{
				var token = await this.AuthenticationService.GetAccessTokenAsync(this.Resource);
				request.Headers[HttpRequestHeader.Authorization] = string.Format("Bearer {0}", token);
			}

			return request;
		}

		internal abstract bool IsExpectedResponse(HttpStatusCode statusCode);

		internal abstract Task ReceiveAsync(HttpWebResponse webResponse);
		#endregion
	}
}
