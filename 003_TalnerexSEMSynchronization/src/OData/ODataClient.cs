using System;
using System.Net;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Exceptions;
using Talnerex.SEM.Synchronization.Platform;

namespace Talnerex.SEM.Synchronization.OData
{
	/// <summary>
	/// Sends OData messages to one base address. Error replies become exceptions through
	/// CrmExceptionFactory; a failure without a reply becomes a NetworkException.
	/// </summary>
	public sealed class ODataClient : IODataClient
	{
		#region Fields
		private readonly Uri baseUri;
		private readonly ISynchronizationPlatform platform;
		#endregion

		#region Constructor
		public ODataClient(Uri baseUri, ISynchronizationPlatform platform)
		{
			if (baseUri == null)
			{
				throw new ArgumentNullException("baseUri");
			}

			if (platform == null)
			{
				throw new ArgumentNullException("platform");
			}

			this.baseUri = baseUri;
			this.platform = platform;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns the same message, filled in by its ReceiveAsync.
		/// </summary>
		public async Task<ODataMessage> ExecuteAsync(ODataMessage message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			var exceptionFactory = new CrmExceptionFactory();

			message.AuthenticationService = this.platform.AuthenticationService;
			message.Resource = this.baseUri;

			try
			{
				var request = await message.ComposeAsync(this.baseUri);

				using (var response = (HttpWebResponse)await request.GetResponseAsync())
				{
					// An unexpected status, a success code included, is an error.
					if (!message.IsExpectedResponse(response.StatusCode))
					{
						throw exceptionFactory.GetExceptionFromWebResponse(response);
					}

					await message.ReceiveAsync(response);
				}
			}
			catch (WebException exception) when (exception.Response is HttpWebResponse)
			{
				using (var response = (HttpWebResponse)exception.Response)
				{
					throw exceptionFactory.GetExceptionFromWebResponse(exception, response);
				}
			}
			catch (WebException exception)
			{
				throw new NetworkException(exception);
			}

			return message;
		}
		#endregion
	}
}
