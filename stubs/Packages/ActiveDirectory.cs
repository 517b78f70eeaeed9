// Sign-in stand-in for the ADAL members the code calls (Microsoft.IdentityModel.Clients.ActiveDirectory, the
// older surface AuthenticationService was written against; the Android-only PlatformParameters(Activity) and
// AuthenticationAgentContinuationHelper are in the Android stand-in). There is no sign-in service here:
// AcquireTokenAsync asks once on the device screen for the account (Application.Current.MainPage
// DisplayPromptAsync) and issues a token that is the account name; the token cache keeps what it issued, in the
// app's folder as ADAL keeps it on the phone, so later calls are silent. CreateFromResourceUrlAsync asks the
// resource for its 401 Bearer challenge for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TradeCensus.Stubs.Packages;
using Xamarin.Forms;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    /// <summary>What the platform's sign-in window needs (on Android, the activity).</summary>
    public interface IPlatformParameters
    {
    }

    /// <summary>A sign-in failure.</summary>
    public class AdalException : Exception
    {
        public AdalException(string message) : base(message)
        {
        }
    }

    /// <summary>The authority and resource a protected resource names in its challenge.</summary>
    public class AuthenticationParameters
    {
        public string Authority { get; set; }

        public string Resource { get; set; }

        /// <summary>Sends an unauthenticated GET to the resource and reads its 401 WWW-Authenticate Bearer challenge.</summary>
        public static async Task<AuthenticationParameters> CreateFromResourceUrlAsync(Uri resourceUrl)
        {
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(resourceUrl).ConfigureAwait(false))
            {
                if (response.StatusCode != HttpStatusCode.Unauthorized)
                {
                    throw new ArgumentException("Unauthorized Http Status Code (401) was expected in the response", nameof(resourceUrl));
                }
                var challenge = response.Headers.WwwAuthenticate.FirstOrDefault(h => string.Equals(h.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase));
                if (challenge == null)
                {
                    throw new ArgumentException("Invalid authenticate header format", nameof(resourceUrl));
                }
                var values = Regex.Matches(challenge.Parameter ?? string.Empty, "([\\w]+)\\s*=\\s*\"([^\"]*)\"").Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value, StringComparer.OrdinalIgnoreCase);
                string authority;
                if (!values.TryGetValue("authorization_uri", out authority))
                {
                    throw new ArgumentException("Invalid authenticate header format", nameof(resourceUrl));
                }
                string resource;
                values.TryGetValue("resource_id", out resource);
                return new AuthenticationParameters { Authority = authority.Replace("oauth2/authorize", string.Empty), Resource = resource };
            }
        }
    }

    /// <summary>The token issued for a resource.</summary>
    public class AuthenticationResult
    {
        public AuthenticationResult(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }
    }

    /// <summary>A token kept in the cache.</summary>
    public class TokenCacheItem
    {
        public string Authority { get; set; }

        public string Resource { get; set; }

        public string ClientId { get; set; }

        public string DisplayableId { get; set; }

        public string AccessToken { get; set; }

        public DateTimeOffset ExpiresOn { get; set; }
    }

    /// <summary>The tokens issued so far, kept in a file of the app's folder.</summary>
    public class TokenCache
    {
        private static readonly object Lock = new object();

        public static TokenCache DefaultShared { get; } = new TokenCache();

        private static string FilePath => DeviceFolder.Combine("files", ".adal-token-cache");

        public IEnumerable<TokenCacheItem> ReadItems()
        {
            lock (Lock)
            {
                if (!File.Exists(FilePath))
                {
                    return new List<TokenCacheItem>();
                }
                return File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Where(f => f.Length == 6).Select(f => new TokenCacheItem
                {
                    Authority = f[0],
                    Resource = f[1],
                    ClientId = f[2],
                    DisplayableId = f[3],
                    AccessToken = f[4],
                    ExpiresOn = DateTimeOffset.Parse(f[5], CultureInfo.InvariantCulture)
                }).ToList();
            }
        }

        public void Clear()
        {
            lock (Lock)
            {
                File.Delete(FilePath);
            }
        }

        internal void Store(TokenCacheItem item)
        {
            lock (Lock)
            {
                var items = ReadItems().Where(i => !(i.Authority == item.Authority && i.Resource == item.Resource && i.ClientId == item.ClientId)).ToList();
                items.Add(item);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, items.Select(i => string.Join("\t", i.Authority, i.Resource, i.ClientId, i.DisplayableId, i.AccessToken, i.ExpiresOn.ToString("o", CultureInfo.InvariantCulture))));
            }
        }
    }

    /// <summary>Signs the user in at an authority and issues tokens for resources.</summary>
    public class AuthenticationContext
    {
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        public AuthenticationContext(string authority)
        {
            if (string.IsNullOrWhiteSpace(authority))
            {
                throw new ArgumentNullException(nameof(authority));
            }
            Authority = authority;
            TokenCache = TokenCache.DefaultShared;
        }

        public string Authority { get; }

        public TokenCache TokenCache { get; }

        /// <summary>
        /// Returns the cached token for the resource while it is valid; else issues one for the account already
        /// signed in with this client (as ADAL refreshes silently), or asks the user for the account.
        /// </summary>
        public async Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, Uri redirectUri, IPlatformParameters parameters)
        {
            var items = TokenCache.ReadItems().Where(i => i.ClientId == clientId).ToList();
            var cached = items.FirstOrDefault(i => i.Authority == Authority && i.Resource == resource && i.ExpiresOn > DateTimeOffset.Now);
            if (cached != null)
            {
                return new AuthenticationResult(cached.AccessToken);
            }

            var account = items.Select(i => i.DisplayableId).FirstOrDefault() ?? await AskAccountAsync().ConfigureAwait(false);
            var item = new TokenCacheItem
            {
                Authority = Authority,
                Resource = resource,
                ClientId = clientId,
                DisplayableId = account,
                AccessToken = account,
                ExpiresOn = DateTimeOffset.Now.Add(TokenLifetime)
            };
            TokenCache.Store(item);
            return new AuthenticationResult(item.AccessToken);
        }

        private static async Task<string> AskAccountAsync()
        {
            var page = Application.Current?.MainPage ?? throw new AdalException("No page is shown to sign in on.");
            var account = await Device.InvokeOnMainThreadAsync(() => page.DisplayPromptAsync("Sign in", "Account name", "Sign in", "Cancel", "user@domain", -1, Keyboard.Email, string.Empty)).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(account))
            {
                throw new AdalException("User canceled authentication");
            }
            return account.Trim();
        }
    }
}
