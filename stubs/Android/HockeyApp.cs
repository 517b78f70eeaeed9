// Stands in for HockeySDK.Xamarin (HockeyApp.MetricsManager, HockeyApp.Android.CrashManager and
// Metrics.MetricsManager): the service is gone, so events and crashes are appended as lines to
// analytics.log in the device folder.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using TradeCensus.Stubs.Packages;

namespace HockeyApp
{
    public static class MetricsManager
    {
        public static void TrackEvent(string eventName, Dictionary<string, string> properties, Dictionary<string, double> measurements)
        {
            Android.Metrics.MetricsManager.TrackEvent(eventName, properties, measurements);
        }

        internal static void Write(string kind, string name, IEnumerable<string> data)
        {
            // One line per event: line breaks inside values (stack traces) are written as \n.
            var line = string.Join(" ", new[] { DateTime.Now.ToString("s"), kind, name }.Concat(data));
            DeviceFolder.AppendLine("analytics.log", line.Replace("\r", "").Replace("\n", "\\n"));
        }
    }
}

namespace HockeyApp.Android
{
    public class CrashManagerListener : Java.Lang.Object
    {
        public virtual bool ShouldAutoUploadCrashes() => false;
    }

    public static class CrashManager
    {
        static bool _registered;

        /// <summary>Records unhandled exceptions as crash lines, for the app identifier given.</summary>
        public static void Register(Context context, string appIdentifier, CrashManagerListener listener)
        {
            if (_registered)
            {
                return;
            }
            _registered = true;
            MetricsManager.Write("register", "crashes", new[] { "app=" + appIdentifier, "autoUpload=" + listener?.ShouldAutoUploadCrashes() });
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                MetricsManager.Write("crash", (e.ExceptionObject as Exception)?.GetType().Name, new[] { (e.ExceptionObject as Exception)?.Message });
        }
    }
}

namespace HockeyApp.Android.Metrics
{
    public static class MetricsManager
    {
        public static void Register(global::Android.App.Application application, string appIdentifier)
        {
            HockeyApp.MetricsManager.Write("register", "metrics", new[] { "app=" + appIdentifier });
        }

        public static void TrackEvent(string eventName, IDictionary<string, string> properties, IDictionary<string, double> measurements)
        {
            HockeyApp.MetricsManager.Write("event", eventName,
                (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)
                .Concat((measurements ?? new Dictionary<string, double>()).Select(m => m.Key + "=" + m.Value)));
        }
    }
}
