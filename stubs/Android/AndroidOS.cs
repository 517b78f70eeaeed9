// Stands in for Mono.Android's Android.OS (Bundle, Environment, IBinder), Android.Runtime and
// the framework ids of Android.Resource.
using System;
using System.Collections.Generic;
using TradeCensus.Stubs.Packages;

namespace Android.OS
{
    /// <summary>Saved instance state: string values by key.</summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => _values[key] = value;

        public ICollection<string> KeySet() => _values.Keys;
    }

    /// <summary>Public storage folders, kept by name in the device folder.</summary>
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static string DirectoryPictures => "Pictures";

        [Obsolete("deprecated")]
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(DeviceFolder.Combine(type));
    }

    public interface IBinder
    {
    }

    /// <summary>A window token.</summary>
    public class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Would renumber the ids of library resources; the app has none here.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateFocused = 16842908;
            public const int StatePressed = 16842919;
        }
    }
}
