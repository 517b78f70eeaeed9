// Not a stand-in itself: the phone's data folder that the package and Android stand-ins read and write
// ($TRADECENSUS_DEVICE_DIR, default "device" under the current directory; see README), and the
// app files 005 ships beside its assembly (AndroidManifest.xml, Resources/).
using System;
using System.IO;

namespace TradeCensus.Stubs.Packages
{
    internal static class DeviceFolder
    {
        public static string Root => Path.GetFullPath(Environment.GetEnvironmentVariable("TRADECENSUS_DEVICE_DIR") ?? "device");

        /// <summary>A path inside the device folder.</summary>
        public static string Combine(params string[] parts) => Path.Combine(Root, Path.Combine(parts));

        /// <summary>A path inside the installed app (the host's output folder).</summary>
        public static string App(params string[] parts) => Path.Combine(AppContext.BaseDirectory, Path.Combine(parts));

        /// <summary>
        /// Makes files/ the Personal folder, as Mono on Android makes the app's files folder. .NET on
        /// Linux takes Personal from $XDG_DOCUMENTS_DIR (not $HOME), so that is pointed there.
        /// </summary>
        public static void MapPersonalFolder()
        {
            var files = Combine("files");
            Directory.CreateDirectory(files);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
        }

        /// <summary>Appends one line to a log file of the device folder.</summary>
        public static void AppendLine(string file, string line)
        {
            Directory.CreateDirectory(Root);
            lock (typeof(DeviceFolder))
            {
                File.AppendAllText(Combine(file), line + Environment.NewLine);
            }
        }
    }
}
