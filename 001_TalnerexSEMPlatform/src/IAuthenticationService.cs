/*
 * Contract for getting an access token for a resource URI, with two separate logout methods.
 */
using System;
using System.Threading.Tasks;

namespace Talnerex.SEM.Platform
{
    public interface IAuthenticationService
    {
        Task<string> GetAccessTokenAsync(Uri resource);

        Task LogoutAsync();

        Task LogoutOldAdalAsync();
    }
}
