// Stands in for the Android parts of Plugin.CurrentActivity, Plugin.Permissions and
// CarouselView.FormsPlugin.Android.
using System.Collections.Generic;
using Android.Content.PM;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Android.App.Activity Activity { get; set; }
        }
    }
}

namespace Plugin.Permissions
{
    /// <summary>Keeps the answers the activity reports for the permissions it asked for.</summary>
    public class PermissionsImplementation
    {
        readonly Dictionary<string, Permission> _results = new Dictionary<string, Permission>();

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            lock (_results)
            {
                for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
                {
                    _results[permissions[i]] = grantResults[i];
                }
            }
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public static class CarouselViewRenderer
    {
        /// <summary>Only makes sure the plugin is loaded; the carousel itself is a Forms view here.</summary>
        public static void Init()
        {
        }
    }
}
