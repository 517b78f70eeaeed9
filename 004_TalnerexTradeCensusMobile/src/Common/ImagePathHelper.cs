using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Common
{
    public static class ImagePathHelper
    {
        #region PathHelper
        /// <summary>
        /// UWP keeps images under Assets/, for example "Assets/home_menu.png";
        /// other platforms take the bare file name.
        /// </summary>
        public static string GetImagePath(string fileName)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                    return $"Assets/{fileName}";
                default:
                    return fileName;
            }
        }
        #endregion
    }
}
