// Stands in for Xamarin.Forms.Platform.Android (the Android part of Xamarin.Forms 5): Forms.Init
// with the platform services, FormsAppCompatActivity and ExportRendererAttribute.
//
// Main thread: Forms.Init remembers the SynchronizationContext of the thread that calls it. When a
// host installed one there (a dispatcher it pumps), BeginInvokeOnMainThread and timers post to
// it; without one, they run inline on the calling thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        /// <summary>
        /// Sets up Xamarin.Forms for the activity: platform services (RuntimePlatform "Android"),
        /// device info, system styles and the renderers exported by the loaded assemblies.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
#pragma warning disable CS0618
            Context = activity;
#pragma warning restore CS0618
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new AndroidPlatformServices(SynchronizationContext.Current);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();
            static readonly HashSet<Timer> Timers = new HashSet<Timer>();
            readonly SynchronizationContext _main;

            public AndroidPlatformServices(SynchronizationContext main)
            {
                _main = main;
            }

            public bool IsInvokeRequired => _main != null && SynchronizationContext.Current != _main;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always light here; Xamarin.Forms on Android follows the night mode of the device's
            /// configuration.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action)
            {
                if (_main == null) action();
                else _main.Post(_ => action(), null);
            }

            public Ticker CreateTicker() => new AndroidTicker(this);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            /// <summary>Android's text sizes in scaled pixels.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
                }
            }

            /// <summary>
            /// Every name gives Color.Default here, where Xamarin.Forms on Android looks the name
            /// up among the platform's colour resources.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));

            /// <summary>There is no browser on this device: the address is written to the console.</summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        lock (Timers) Timers.Remove(timer);
                        timer.Dispose();
                    }
                }));
                lock (Timers) Timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication() => System.Environment.Exit(0);

            /// <summary>Native views take no room on this text screen.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }

        /// <summary>Animation frames every 16 ms while animations run.</summary>
        sealed class AndroidTicker : Ticker
        {
            readonly IPlatformServices _services;
            Timer _timer;

            public AndroidTicker(IPlatformServices services)
            {
                _services = services;
            }

            protected override void EnableTimer()
            {
                // Frames come from a threading timer, each reporting a fixed 16 ms step, where
                // Xamarin.Forms on Android ticks with a ValueAnimator tied to the display's
                // frames.
                _timer = new Timer(_ => _services.BeginInvokeOnMainThread(() => SendSignals(16)), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>A phone of 1080 x 1920 pixels at scale 3.</summary>
        sealed class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed sizes, where Xamarin.Forms reads the size and density of the actual display.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        /// <summary>The Device.Styles of the platform.</summary>
        sealed class ResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// Sets font sizes only, where Xamarin.Forms on Android builds these styles from the
            /// theme's text appearances, colours included.
            /// </summary>
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary
                {
                    [Device.Styles.TitleStyleKey] = LabelStyle(24),
                    [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                    [Device.Styles.BodyStyleKey] = LabelStyle(14),
                    [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                    [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                    [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
                };
            }

            static Style LabelStyle(double fontSize)
            {
                return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
            }
        }

        /// <summary>Files of the app's private folder.</summary>
        sealed class IsolatedStorage : IIsolatedStorageFile
        {
            readonly string _root;

            public IsolatedStorage(string root)
            {
                _root = root;
            }

            string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity that hosts a Forms application and passes its lifecycle on to it: start,
    /// sleep on pause, resume after a pause, and the back button to the current page.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Xamarin.Forms.Application _application;
        bool _started, _paused;

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            // Only makes the application current; no page is rendered or set as the activity's
            // content, where Xamarin.Forms builds the platform renderers and shows the main page.
            Xamarin.Forms.Application.SetCurrentApplication(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                _application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_started && !_paused)
            {
                _paused = true;
                _application?.SendSleep();
            }
        }

        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }
            base.OnBackPressed();
        }
    }
}
