// Not a stand-in itself: the phone's data folder that the plugin stand-ins read and write
// ($TRADECENSUS_DEVICE_DIR, default "device" under the current directory; see README).
using System;
using System.IO;

namespace TradeCensus.Stubs.Packages
{
    internal static class DeviceFolder
    {
        public static string Root => Path.GetFullPath(Environment.GetEnvironmentVariable("TRADECENSUS_DEVICE_DIR") ?? "device");

        /// <summary>A path inside the device folder.</summary>
        public static string Combine(params string[] parts) => Path.Combine(Root, Path.Combine(parts));
    }
}
