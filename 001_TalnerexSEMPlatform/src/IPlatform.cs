/*
 * Groups the authentication, logging and configuration services with a version string behind one
 * object.
 */
namespace Talnerex.SEM.Platform
{
    public interface IPlatform
    {
        IAuthenticationService AuthenticationService { get; }

        ILogger Logger { get; }
        IConfigurationService ConfigurationService { get; }

        string Version { get; }
    }
}
