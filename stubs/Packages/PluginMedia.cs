// Stand-in for the Xam.Plugin.Media package. The device's camera is its folder
// $TRADECENSUS_DEVICE_DIR/camera/: a device with that folder has a camera, and taking a photo copies the
// newest image file there into the app's own folder (files/Pictures), as the real plugin stores a photo it
// took. An empty camera folder is a photo the user did not take (the real plugin then returns null).
// The photo is kept as it is: size and quality options are not applied.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using TradeCensus.Stubs.Packages;

namespace Plugin.Media.Abstractions
{
    /// <summary>Which camera to open.</summary>
    public enum CameraDevice
    {
        Rear
    }

    /// <summary>The size a photo is scaled to.</summary>
    public enum PhotoSize
    {
        Medium,
        Large
    }

    /// <summary>How a photo is taken and stored.</summary>
    public class StoreCameraMediaOptions
    {
        public bool? AllowCropping { get; set; }

        public int CompressionQuality { get; set; }

        public CameraDevice DefaultCamera { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public bool SaveToAlbum { get; set; }
    }

    /// <summary>A photo that was taken.</summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }

    /// <summary>The device's camera.</summary>
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    /// <summary>The entry point of the plugin.</summary>
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();
    }

    internal class DeviceMedia : IMedia
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp" };

        public bool IsCameraAvailable => Directory.Exists(DeviceFolder.Combine("camera"));

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable)
            {
                throw new NotSupportedException("No camera available.");
            }
            var newest = new DirectoryInfo(DeviceFolder.Combine("camera")).GetFiles()
                .Where(f => ImageExtensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();
            if (newest == null)
            {
                return Task.FromResult<MediaFile>(null);
            }
            var folder = DeviceFolder.Combine("files", "Pictures");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + newest.Extension);
            newest.CopyTo(path, true);
            return Task.FromResult(new MediaFile(path));
        }
    }
}
