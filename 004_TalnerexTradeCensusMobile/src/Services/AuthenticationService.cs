namespace Talnerex.TradeCensus.Mobile.Services
{
    using Talnerex.TradeCensus.Mobile.Services.Interfaces;
    using Microsoft.IdentityModel.Clients.ActiveDirectory;
    using Ninject;
    using Ninject.Parameters;
    using SEM.Platform;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using TradeCensus.Mobile.Common;
    using TradeCensus.Mobile.Extensions;
    using TradeCensus.Mobile.Models.Enums;
    using TradeCensus.Mobile.Resources;

    /// <summary>
    /// The authentication service.
    /// </summary>
    public class AuthenticationService : SEM.Platform.IAuthenticationService
    {
        /// <summary>
        /// The platform parameters.
        /// </summary>
        private readonly Lazy<IPlatformParameters> _platformParameters;

        /// <summary>
        /// The configuration service.
        /// </summary>
        private readonly IConfigurationService _configurationService;

        /// <summary>
        /// The external user service.
        /// </summary>
        private readonly IExternalUserService _externalUserService;

        /// <summary>
        /// The authentication context.
        /// </summary>
        private AuthenticationContext _authenticationContext;

        /// <summary>
        /// The service CRM token.
        /// </summary>
        private string _serviceCrmToken;

        /// <summary>
        /// The resource dictionary.
        /// </summary>
        private IDictionary<string, string> _resourceDictionary = new Dictionary<string, string>();

        /// <summary>
        /// The share point token.
        /// </summary>
        private string _sharePointToken;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationService"/> class.
        /// </summary>
        /// <param name="configurationService">The configuration service.</param>
        /// <param name="externalUserService">The external user service.</param>
        public AuthenticationService(IConfigurationService configurationService, ExternalUserService externalUserService)
        {
            // The platform parameters are resolved from the container as a Lazy, so they are only
            // created when a token is first requested interactively.
            this._platformParameters = App.Container.Get<Lazy<IPlatformParameters>>();
            this._configurationService = configurationService;
            this._externalUserService = externalUserService;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the access token asynchronously.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// resource
        /// or
        /// EnumeratorType
        /// </exception>
        public virtual async Task<string> GetAccessTokenAsync(Uri resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            // The enumerator type comes from configuration and decides whether tokens come from
            // the external token service or from the directory sign-in below.
            var endpointType = this._configurationService.GetEnumFromConfiguration<EnumeratorType>(Constants.EnumeratorTypeKey);
            if (!endpointType.HasValue)
            {
                throw new ArgumentNullException(Resources.UserTypeNotDefined);
            }

            // External users get one CRM token and one SharePoint token, each cached in a field
            // until it is blank again; the host patterns pick which cache is used.
            if (endpointType == EnumeratorType.External && Regex.IsMatch(resource.Host, Constants.OrganizationRegex))
            {
                // The cached token is reused without an expiry check, so a token stays in use
                // until this field is replaced.
                if (String.IsNullOrWhiteSpace(this._serviceCrmToken))
                {
                    // Guid.Parse throws FormatException if the configured business unit value is
                    // not a GUID.
                    Guid crmBusinessUnitId = Guid.Parse(this._configurationService.GetConfiguration(Constants.CRMBusinessUnitId).ToString());
                    var tokenRetrieval = await this._externalUserService.RetrieveAccessToken(resource.AbsoluteUri, crmBusinessUnitId);

                    // Throw an exception if the user is an External user and doesn't have TCTerritory assigned.
                    if (tokenRetrieval.ExternalUser != null && tokenRetrieval.ExternalUser.TradeCensusTerritoryId == null)
                    {
                        // The exception is thrown before the token is stored, so a user without a
                        // territory never gets a cached token and every later call retries the
                        // token service.
                        throw new TradeCensus.Mobile.ExceptionTypes.TradeCensusFunctionalException(Resources.UserTCTerritoryNotAssigned);
                    }

                    this._serviceCrmToken = tokenRetrieval.Token;

                    // The external user is saved only after the territory check passes, so local
                    // storage never holds an external user without a territory from this path.
                    await this._externalUserService.SaveExternalUserAsync(tokenRetrieval.ExternalUser);
                }

                return this._serviceCrmToken;
            }

            // This is the same flow as the CRM branch, but the cache is separate, so each resource
            // type is fetched and checked on its own.
            if (endpointType == EnumeratorType.External && Regex.IsMatch(resource.Host, Constants.SharePointRegex))
            {
                if (String.IsNullOrWhiteSpace(this._sharePointToken))
                {
                    Guid crmBusinessUnitId = Guid.Parse(this._configurationService.GetConfiguration(Constants.CRMBusinessUnitId).ToString());
                    var tokenRetrieval = await this._externalUserService.RetrieveAccessToken(resource.AbsoluteUri, crmBusinessUnitId);

                    // Throw an exception if the user is an External user and doesn't have TCTerritory assigned.
                    if (tokenRetrieval.ExternalUser != null && tokenRetrieval.ExternalUser.TradeCensusTerritoryId == null)
                    {
                        throw new TradeCensus.Mobile.ExceptionTypes.TradeCensusFunctionalException(Resources.UserTCTerritoryNotAssigned);
                    }

                    this._sharePointToken = tokenRetrieval.Token;

                    await this._externalUserService.SaveExternalUserAsync(tokenRetrieval.ExternalUser);
                }

                return this._sharePointToken;
            }

            AuthenticationParameters parameters = null;
            // The order matters: login hosts are tested before SharePoint hosts, then hosts
            // already seen, and an unknown host comes last.
            if (Regex.IsMatch(resource.Host, Constants.LoginRegex))
            {
                // If resource is for CRM, authority should be common detection
                parameters = new AuthenticationParameters
                {
                    Authority = Constants.LoginAuthority,
                    Resource = Constants.LoginResource
                };
            }
            else if (Regex.IsMatch(resource.Host, Constants.SharePointRegex))
            {
                // If resource is for SharePoint, authority should be login.windows.net/{tenant}
                parameters = new AuthenticationParameters
                {
                    Authority = Constants.LoginWindowsWithIdentifier,
                    Resource = $"{resource.Scheme}://{resource.Host}"
                };
            }
            else if (this._resourceDictionary.ContainsKey(resource.Host))
            {
                // For a host seen before, its recorded resource is looked up in the token cache.
                // If no cache entry matches, parameters stays null, so the context is rebuilt with
                // a null authority.
                var cache = this._authenticationContext?.TokenCache.ReadItems().ToList()
                    .FirstOrDefault(i => i.Resource == this._resourceDictionary[resource.Host]);
                if (cache != null)
                {
                    parameters = new AuthenticationParameters
                    {
                        Authority = cache.Authority,
                        Resource = cache.Resource
                    };
                }
            }
            else
            {
                // If resource unknown, use resource url to acquire the authority parameters
                parameters = await AuthenticationParameters.CreateFromResourceUrlAsync(resource);
                // The resource URL only gives the resource; the authority it reports is replaced
                // by the common login authority.
                parameters.Authority = Constants.LoginAuthority;
            }

            // The context is rebuilt whenever the authority changes, and rebuilding it skips the
            // cache lookup below, so a change of authority always goes on to AcquireTokenAsync.
            if (this._authenticationContext == null || this._authenticationContext.Authority != parameters?.Authority) 
            {
                this._authenticationContext = new AuthenticationContext(parameters?.Authority);
            }
            else
            {
                // Only an unexpired entry that matches both authority and resource is returned
                // without calling the sign-in flow.
                var cache = this._authenticationContext.TokenCache.ReadItems().ToList()
                .FirstOrDefault(i => i.Authority == parameters?.Authority
                                     && i.Resource == parameters?.Resource
                                     && i.ExpiresOn > DateTimeOffset.Now);
                if (cache != null)
                {
                    return cache.AccessToken;
                }
            }

            var result = await this._authenticationContext.AcquireTokenAsync(parameters?.Resource, AppConfig.AuthenticationClientId, new Uri(AppConfig.AuthenticationRedirectUri), this._platformParameters.Value);
            // The host is mapped to the resource that was actually used. A later call for the same
            // host, with no login or SharePoint match, then finds its cached token through this
            // map.
            if (this._resourceDictionary.ContainsKey(resource.Host))
            {
                this._resourceDictionary[resource.Host] = parameters?.Resource;
            }
            else
            {
                this._resourceDictionary.Add(resource.Host, parameters?.Resource);
            }

            return result.AccessToken;
        }

        /// <summary>
        /// The logout old ADAL asynchronously.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task LogoutOldAdalAsync()
        {
            // The old authority's token cache is cleared before the sign-out URL is called, so a
            // failed request still leaves no cached tokens.
            var context = new AuthenticationContext(Constants.LoginOldAdalAuthority);
            context.TokenCache.Clear();
            using HttpClient client = new HttpClient();
            var url = String.Format(Constants.LogoutOldAdalUrl, Uri.EscapeDataString("http://tradecensus"));
            await client.GetAsync(url);
            // The host-to-resource map is reset only after the sign-out request completes; if
            // GetAsync throws, the map is kept.
            this._resourceDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// The logout asynchronously.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public virtual async Task LogoutAsync()
        {
            // Every failure here is swallowed, so sign-out never throws. The resource map is reset
            // with the token cache, before the request, so a failed request leaves no host mapped
            // to a cleared cache entry.
            try
            {
                var context = new AuthenticationContext("https://login.windows.net/common");
                context.TokenCache.Clear();
                this._resourceDictionary = new Dictionary<string, string>();
                // The external user's tokens go with the cache, so the next sign-in asks the
                // token service again and stores the user it names.
                this._serviceCrmToken = null;
                this._sharePointToken = null;
                using HttpClient client = new HttpClient();
                var url = String.Format(Constants.LogoutUrl, Uri.EscapeDataString("http://tradecensus"));
                await client.GetAsync(url);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
