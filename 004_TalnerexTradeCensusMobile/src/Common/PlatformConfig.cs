/*
 * Supplies platform-dependent settings: camera options assembled from AppConfig, and a
 * per-platform app identifier. Both are expression-bodied properties, so every read builds a new
 * StoreCameraMediaOptions object or runs the platform switch again.
 */
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Common
{
    public static class PlatformConfig
    {
        public static string HockeyAppId => GetHockeyAppId();

        public static StoreCameraMediaOptions CameraMediaOptions => GetCameraOptions();

        private static StoreCameraMediaOptions GetCameraOptions()
        {
            return new StoreCameraMediaOptions
            {
                AllowCropping = false,
                CompressionQuality = AppConfig.PhotoCompressionQuality,
                DefaultCamera = AppConfig.DefaultCamera,
                PhotoSize = AppConfig.PhotoSizePercentage,
                SaveToAlbum = AppConfig.SavePicturesToAlbum
            };
        }

        #region Hockey

        private static string GetHockeyAppId()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return "<hockeyapp-android-app-id>";
                case Device.iOS:
                    return "<hockeyapp-ios-app-id>";
                case Device.UWP:
                    return "<hockeyapp-uwp-app-id>";
            }
            // Reached on any platform other than Android, iOS or UWP, so callers get null there.
            return null;
        }
        #endregion
    }
}
