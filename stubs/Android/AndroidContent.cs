// Stands in for Mono.Android's Android.Content (Context, Intent, SharedPreferences),
// Android.Content.PM (PackageManager reading 005's AndroidManifest.xml),
// Android.Content.Res (Resources: ids of the app's Resource class, files under Resources/) and
// Android.Preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views.InputMethods;
using TradeCensus.Stubs.Packages;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        PackageManager _packageManager;
        Android.Content.Res.Resources _resources;

        public virtual PackageManager PackageManager => _packageManager ?? (_packageManager = new PackageManager());

        public virtual string PackageName => PackageManager.Manifest.PackageName;

        public virtual Android.Content.Res.Resources Resources => _resources ?? (_resources = new Android.Content.Res.Resources(this));

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // Only the input method name is known; any other name gives null here, where Android
            // returns its system services such as the window or connectivity manager.
            return name == InputMethodService ? InputMethodManager.Instance : null;
        }

        /// <summary>The app's folder on external storage: Android/data/&lt;package&gt;/files/&lt;type&gt;, created on demand.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var path = DeviceFolder.Combine("Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode is ignored and every name maps to one process-wide instance kept in the
            // device folder.
            return SharedPreferences.Get(name);
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public class Intent : Java.Lang.Object
    {
    }

    public interface ISharedPreferences : IDisposable
    {
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutString(string key, string value);
    }

    /// <summary>
    /// One preferences file, shared by the whole process, kept as Android's XML map in
    /// prefs/&lt;name&gt;.xml of the device folder.
    /// </summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> Opened = new Dictionary<string, SharedPreferences>();

        readonly string _file;
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        SharedPreferences(string file)
        {
            _file = file;
            if (File.Exists(file))
            {
                foreach (var element in XDocument.Load(file).Root.Elements("string"))
                {
                    _values[(string)element.Attribute("name")] = element.Value;
                }
            }
        }

        public static SharedPreferences Get(string name)
        {
            var file = DeviceFolder.Combine("prefs", name + ".xml");
            lock (Opened)
            {
                if (!Opened.TryGetValue(file, out var preferences))
                {
                    Opened[file] = preferences = new SharedPreferences(file);
                }
                return preferences;
            }
        }

        public bool Contains(string key)
        {
            lock (_values) return _values.ContainsKey(key);
        }

        public string GetString(string key, string defValue)
        {
            lock (_values) return _values.TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>Applies an editor's changes (a clear first) and writes the file.</summary>
        bool Apply(bool clear, Dictionary<string, string> changes)
        {
            lock (_values)
            {
                if (clear) _values.Clear();
                foreach (var change in changes)
                {
                    if (change.Value == null) _values.Remove(change.Key);
                    else _values[change.Key] = change.Value;
                }
                var map = new XElement("map", _values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)));
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                var temp = _file + ".tmp";
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(temp);
                File.Move(temp, _file, true);
                // A failed write throws out of Commit here, where Android's commit returns false
                // when the values could not be written.
                return true;
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _preferences;
            readonly Dictionary<string, string> _changes = new Dictionary<string, string>();
            bool _clear;

            public Editor(SharedPreferences preferences)
            {
                _preferences = preferences;
            }

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                var done = _preferences.Apply(_clear, _changes);
                _clear = false;
                _changes.Clear();
                return done;
            }
        }
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        [Obsolete("deprecated")]
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    /// <summary>Knows the one installed package, from the AndroidManifest.xml shipped beside the app.</summary>
    public class PackageManager : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        PackageInfo _manifest;

        internal PackageInfo Manifest
        {
            get
            {
                if (_manifest == null)
                {
                    var root = XDocument.Load(DeviceFolder.App("AndroidManifest.xml")).Root;
                    _manifest = new PackageInfo
                    {
                        PackageName = (string)root.Attribute("package"),
                        VersionName = (string)root.Attribute(AndroidNs + "versionName"),
                    };
                }
                return _manifest;
            }
        }

        public PackageInfo GetPackageInfo(string packageName, [GeneratedEnum] PackageInfoFlags flags)
        {
            if (packageName != Manifest.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return Manifest;
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources: ids come from the app's generated Resource class (found in the
    /// application's assembly), contents from the files under Resources/ shipped beside the app.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal Resources(Context context)
        {
        }

        static IEnumerable<FieldInfo> Fields(string defType)
        {
            var app = Android.App.Application.Context ?? throw new InvalidOperationException("no application");
            var resource = app.GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            var kind = resource?.GetNestedTypes().FirstOrDefault(t => string.Equals(t.Name, defType, StringComparison.OrdinalIgnoreCase));
            return kind?.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)) ?? Enumerable.Empty<FieldInfo>();
        }

        /// <summary>The id of a named resource of the given type, or 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var field = Fields(defType).FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            return field == null ? 0 : (int)field.GetValue(null);
        }

        [Obsolete("deprecated")]
        public Drawable GetDrawable(int id)
        {
            var name = Fields("drawable").FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name
                ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            var folder = DeviceFolder.App("Resources", "drawable");
            var file = Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(System.IO.Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                : null;
            if (file == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            if (file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                // Only <shape> drawables are used by the app.
                var root = XDocument.Load(file).Root;
                if (root.Name.LocalName != "shape")
                {
                    throw new NotFoundException(file);
                }
                // The shape's colour, corners and stroke are not read from the file; a blank
                // GradientDrawable comes back, where Android inflates them. Any other XML
                // drawable, such as a selector, throws here, while Android would inflate it.
                return new GradientDrawable();
            }
            var bytes = File.ReadAllBytes(file);
            return new BitmapDrawable(this, BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
