// Stands in for the Android-only part of ADAL (Microsoft.IdentityModel.Clients.ActiveDirectory,
// monoandroid lib): PlatformParameters(Activity) and AuthenticationAgentContinuationHelper. The
// rest of ADAL's stand-in is in stubs/Packages.
using Android.App;
using Android.Content;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    /// <summary>
    /// The activity the sign-in is shown over. Sign-in here is asked on the device screen, so the
    /// activity is not kept.
    /// </summary>
    public class PlatformParameters : IPlatformParameters
    {
        public PlatformParameters(Activity callerActivity)
        {
        }
    }

    public static class AuthenticationAgentContinuationHelper
    {
        /// <summary>
        /// Hands a browser sign-in activity's result back to ADAL. Sign-in here is asked on the
        /// device screen, never through such an activity, so no sign-in waits for a result.
        /// </summary>
        public static void SetAuthenticationAgentContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
