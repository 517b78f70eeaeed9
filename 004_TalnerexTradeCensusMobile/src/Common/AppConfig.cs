/*
 * Holds fixed settings for sign-in, search result counts and the camera. Photo quality and size
 * depend on the runtime platform: Android gets compression quality 50 and medium photos, and every
 * other platform gets 80 and large.
 */
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Common
{
    public static class AppConfig
    {
        public const string AuthenticationAuthority = "https://login.windows.net/common";
        public const string ReachabilityCheckUrl = "login.windows.net";
        public const string AuthenticationClientId = "<authentication-client-id>";
        public const string AuthenticationRedirectUri = "http://tradecensus";
        public const int SearchMultipleChoiceAnswers = 10;
        public const int SearchItems = 10;
        /// <summary>
        /// This is a static field rather than a const because its value is chosen at run time from
        /// the platform.
        /// </summary>
        public static int PhotoCompressionQuality = Device.RuntimePlatform == Device.Android ? 50 : 80;
        public static PhotoSize PhotoSizePercentage = Device.RuntimePlatform == Device.Android ? PhotoSize.Medium : PhotoSize.Large;

        //Camera.
        public const CameraDevice DefaultCamera = CameraDevice.Rear;
        public const bool SavePicturesToAlbum = false;
    }
}
