/*
 * Fetches organization config sets and access tokens from an external web service, and stores an
 * external user in the local database. Every request first gets an Azure AD access token through
 * ADAL's AuthenticationContext, using the platform parameters resolved from the container. It then
 * sends a GET with that bearer token and an API key header. A successful body is deserialised with
 * Json.NET, while a failed one becomes an exception that carries the server's message when the
 * body has one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using Ninject;

namespace Talnerex.TradeCensus.Mobile.Services
{
    public class ExternalUserService : IExternalUserService
    {
        #region Constants

        private readonly string _organizationRetrievalEndpoint = Constants.ExternalServiceBaseUrl + "RetrieveConfigSets";
        private readonly string _tokenRetrievalEndpoint = Constants.ExternalServiceBaseUrl + "RetrieveToken?organizationUrl={0}&businessUnitId={1}";

        #endregion

        /// <summary>
        /// Resolved as a Lazy, so the platform parameters are only built when the first token
        /// request reads Value.
        /// </summary>
        private readonly Lazy<IPlatformParameters> _platformParameters;

        public ExternalUserService()
        {
            _platformParameters = App.Container.Get<Lazy<IPlatformParameters>>();
        }

		#pragma warning disable 1998
        /// <summary>
        /// Any non-success response throws inside ExecuteMessage before deserialisation runs; a
        /// body holding the JSON literal null gives a null list.
        /// </summary>
        public async Task<List<ExternalOrganization>> RetrieveOrganizations()
        {
            string response = await ExecuteMessage(_organizationRetrievalEndpoint);
            var organizations = JsonConvert.DeserializeObject<List<ExternalOrganization>>(response);
            return organizations;

        }

        public async Task<TokenRetrieval> RetrieveAccessToken(string organizationUrl, Guid businessUnitId)
        {
            // The template needs the organization URL in {0} and the business unit id in {1}.
            var urlrequest = string.Format(_tokenRetrievalEndpoint, organizationUrl, businessUnitId);
            string response = await ExecuteMessage(urlrequest);
            var tokenObject = JsonConvert.DeserializeObject<TokenRetrieval>(response);
            return tokenObject;
        }

        public async Task SaveExternalUserAsync(ExternalUser user)
        {
            var context = App.Container.Get<ISynchronizationContext>();
            // Dropping and recreating the table before the write leaves this user as the only row
            // in the table afterwards; earlier rows are discarded.
            await context.Platform.DatabaseConnection.DropTableAsync<ExternalUser>();
            await context.Platform.DatabaseConnection.CreateTableAsync<ExternalUser>();
            await context.CreateOrUpdateLocalAsync(user);

        }

        private async Task<string> RequestAccessToken()
        {
            var authContext = new AuthenticationContext(Constants.LoginAuthority);
            var uri = new Uri(Constants.ExternalReturnUri);
            // Each call asks ADAL for a new result, which may come from its token cache or from a
            // sign-in, and passes on only the access token string.
            var authenticationResult =
                await
                authContext.AcquireTokenAsync(Constants.ExternalResourceid, Constants.ExternalClientId, uri,
                                              _platformParameters.Value);
            return authenticationResult.AccessToken;
        }

        private async Task<string> ExecuteMessage(string url)
        {
            // A token is requested before every HTTP call, so each public retrieval goes through
            // its own authentication step.
            string token = await RequestAccessToken();
            // A new client is created for every request and disposed with its response.
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Constants.AuthenticationHeaderBearer, token);
			httpClient.DefaultRequestHeaders.Add(Constants.AuthenticationHeaderApiKey, Constants.ExternalEnumeratorApiKey);
			using HttpResponseMessage responseMessage = await httpClient.GetAsync(url);
            if (responseMessage.IsSuccessStatusCode)
            {
                return await responseMessage.Content.ReadAsStringAsync();
            }

            var errorContent = await responseMessage.Content.ReadAsStringAsync();
            // A body that is not a flat JSON object gives no message, and the no-details text
            // below is thrown for it.
            Dictionary<string, string> serialized = null;
            try
            {
                serialized = JsonConvert.DeserializeObject<Dictionary<string, string>>(errorContent);
            }
            catch (JsonException)
            {
            }
            // ContainsKey guards the indexer, which would throw KeyNotFoundException for a JSON
            // object without the message key.
            if (serialized != null && serialized.ContainsKey(Constants.MessageDictionaryKey))
            {
                throw new Exception(serialized[Constants.MessageDictionaryKey]);
            }

            // Also reached when the body is not a flat JSON object, deserialises to null or lacks
            // the message key.
            throw new Exception(Resources.Resources.ExternalAccessErrorMessageNoDetails);
        }
    }
}
