/*
 * Finds a stored picture by name in the current activity's external Pictures directory and returns
 * its bytes. It returns null when no file matches or when any exception occurs, and errors are
 * reported to analytics.
 */
using System;
using System.IO;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Talnerex.TradeCensus.Mobile.Common;
using Java.IO;
using Plugin.CurrentActivity;

namespace Talnerex.TradeCensus.Mobile.Droid.Platform
{
    public class LocalImageLoader : ILocalImageLoader
    {
        private readonly IAnalyticsService _analyticsService;

        public LocalImageLoader(IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        public byte[] FindLocalImage(string name)
        {
            try
            {
                var pictureDirectory = CrossCurrentActivity.Current.Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                // This is a full-path prefix match, so the name "abc" matches both "abc.jpg" and
                // "abcd.png". The last match in GetFiles order is used.
                var pictureFilePath = Directory.GetFiles(pictureDirectory.Path).LastOrDefault(f => f.StartsWith(System.IO.Path.Combine(pictureDirectory.Path, name)));

                if (pictureFilePath != null)
                {
                    return System.IO.File.ReadAllBytes(pictureFilePath);
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed after tracking, and execution falls through to return
                // null.
                _analyticsService.TrackException(ex);
            }

            return null;
        }
    }
}
