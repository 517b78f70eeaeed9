// Stands in for Android's launcher and activity manager: starts the app's [Application] class and
// its main [Activity] (found in 005's assembly) and drives their lifecycle through the Android
// stand-in's Instrumentation; and for the platform's view system: shows the controls for which 005
// exports renderers through those renderers and their native views.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Application = Android.App.Application;

namespace TradeCensus.Device
{
    sealed class Phone : IControlHost
    {
        readonly Instrumentation _instrumentation = new Instrumentation();
        readonly Type _applicationType;
        readonly Type _activityType;
        /// <summary>Element type to renderer type, as 005 exports them.</summary>
        readonly Dictionary<Type, Type> _renderers;
        readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _made = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        readonly ConditionalWeakTable<MapView, GoogleMap> _maps = new ConditionalWeakTable<MapView, GoogleMap>();
        Application _application;
        Activity _activity;
        GoogleMap _shownMap;
        Xamarin.Forms.Application _watched;

        public Phone()
        {
            var droid = typeof(Talnerex.TradeCensus.Mobile.Droid.MainActivity).Assembly;
            _applicationType = droid.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            _activityType = droid.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            _renderers = droid.GetCustomAttributesData()
                .Where(a => a.AttributeType == typeof(ExportRendererAttribute))
                // Written ExportRenderer(typeof(element), typeof(renderer)).
                .ToDictionary(a => (Type)a.ConstructorArguments[0].Value, a => (Type)a.ConstructorArguments[1].Value);
        }

        /// <summary>Whether the app's activity is on screen.</summary>
        public bool Running => _activity != null;

        /// <summary>Starts the app as the launcher does: the application (if its process is new), then the main activity.</summary>
        public void Start(Bundle savedInstanceState = null)
        {
            if (_application == null)
            {
                _application = (Application)Activator.CreateInstance(_applicationType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                _instrumentation.CallApplicationOnCreate(_application);
            }
            _activity = (Activity)Activator.CreateInstance(_activityType);
            _instrumentation.CallActivityOnCreate(_activity, savedInstanceState);
            Watch(Xamarin.Forms.Application.Current);
            _instrumentation.CallActivityOnStart(_activity);
            _instrumentation.CallActivityOnResume(_activity);
        }

        /// <summary>
        /// Ends the app as Android does when it reclaims a backgrounded app: the activity is paused,
        /// saves its instance state, stops and is destroyed; the process ends; then the app starts
        /// again with that state.
        /// </summary>
        public void Restart()
        {
            Bundle state = null;
            if (_activity != null)
            {
                _instrumentation.CallActivityOnPause(_activity);
                state = new Bundle();
                _instrumentation.CallActivityOnSaveInstanceState(_activity, state);
                _instrumentation.CallActivityOnStop(_activity);
                _instrumentation.CallActivityOnDestroy(_activity);
                _activity = null;
                Console.WriteLine("saved state: " + (state.KeySet().Count == 0 ? "(none)" : string.Join(", ", state.KeySet().Select(k => $"{k}={state.GetString(k)}"))));
            }
            Program.ClearScreen();
            // A new process: no Forms application and no Android application object yet.
            Xamarin.Forms.Application.Current = null;
            _application = null;
            Start(state);
        }

        /// <summary>The back key, passed to the activity; when it finishes, it is paused, stopped and destroyed.</summary>
        public string Back()
        {
            if (_activity == null)
                return "the app is not running ('restart' starts it)";
            _activity.OnBackPressed();
            if (_activity.IsFinishing)
            {
                Finish();
                return "back left the app ('restart' starts it again)";
            }
            return null;
        }

        void Finish()
        {
            _instrumentation.CallActivityOnPause(_activity);
            _instrumentation.CallActivityOnStop(_activity);
            _instrumentation.CallActivityOnDestroy(_activity);
            _activity = null;
            Program.ClearScreen();
        }

        /// <summary>Leaves the app: the activity finishes.</summary>
        public void Stop()
        {
            if (_activity != null)
                Finish();
        }

        public void Begin() => _shownMap = null;

        /// <summary>
        /// Makes the renderer of an element that 005 exports one for, as the platform does when the
        /// element comes into the app's page tree; null when there is none (or it failed).
        /// </summary>
        IVisualElementRenderer Renderer(View view, out string failure)
        {
            failure = null;
            var type = view.GetType();
            while (type != null && !_renderers.ContainsKey(type))
                type = type.BaseType;
            if (type == null || _activity == null)
                return null;
            if (_made.TryGetValue(view, out var renderer))
                return renderer;
            try
            {
                var handler = _renderers[type];
                renderer = (IVisualElementRenderer)(handler.GetConstructor(new[] { typeof(Android.Content.Context) }) != null
                    ? Activator.CreateInstance(handler, _activity)
                    : Activator.CreateInstance(handler));
                renderer.SetElement(view);
            }
            catch (Exception ex)
            {
                failure = $"{_renderers[type].Name} failed: {ex.GetType().Name}: {ex.Message}";
                return null;
            }
            _made.Add(view, renderer);
            return renderer;
        }

        /// <summary>Makes the renderers of the app's elements now and whenever elements join its page tree.</summary>
        void Watch(Xamarin.Forms.Application app)
        {
            if (app == null || app == _watched)
                return;
            _watched = app;
            app.DescendantAdded += (sender, e) => Attach(e.Element);
            Attach(app);
        }

        void Attach(Element element)
        {
            if (element is View view)
                Renderer(view, out _);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Attach(child);
        }

        public bool Show(View view, Screen screen, string indent)
        {
            var renderer = Renderer(view, out var failure);
            if (failure != null)
                screen.Line(indent, "! " + failure);
            if (renderer == null)
                return failure != null;
            var control = renderer.GetType().GetProperty("Control")?.GetValue(renderer) as AView;
            switch (control)
            {
                case MapView mapView:
                    ShowMap(view, mapView, screen, indent);
                    return true;
                case EditText edit:
                    screen.ShowField(indent, "editor", view, null, edit.Text, text =>
                    {
                        // Typed on the native field, then the keyboard's action key.
                        edit.Text = text;
                        edit.OnEditorAction(edit.ImeOptions);
                    });
                    return true;
                case Android.Widget.ImageButton button:
                    var name = Name(view);
                    screen.Line(indent, $"[image button] {name}{(view.IsEnabled ? "" : " (disabled)")}");
                    screen.AddTap(name, () => { if (view.IsEnabled) button.PerformClick(); });
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>What the user sees of an image button: the name of its image.</summary>
        static string Name(View view)
        {
            var image = view.GetType().GetProperty("DefaultImage")?.GetValue(view) as string;
            return view.AutomationId ?? (image != null ? Path.GetFileNameWithoutExtension(image) : view.GetType().Name);
        }

        void ShowMap(View view, MapView mapView, Screen screen, string indent)
        {
            if (!_maps.TryGetValue(mapView, out var map))
            {
                // The same map the renderer got; it comes on the main thread once loaded.
                mapView.GetMapAsync(new MapReady(m => _maps.AddOrUpdate(mapView, m)));
                screen.Line(indent, "[map] (loading)");
                return;
            }
            _shownMap = map;
            var camera = map.CameraPosition;
            screen.Line(indent, FormattableString.Invariant($"[map] centre {camera.Target.Latitude:0.######} {camera.Target.Longitude:0.######} zoom {camera.Zoom:0.#}{(view.IsEnabled ? "" : " (disabled)")}"));
            foreach (var marker in map.Markers)
                screen.Line(indent + "  ", FormattableString.Invariant($"pin {marker.Position.Latitude:0.######} {marker.Position.Longitude:0.######} {marker.Title}").TrimEnd());
        }

        /// <summary>A tap on the map shown on screen, at a point.</summary>
        public string MapTap(double latitude, double longitude)
        {
            if (_shownMap == null)
                return "no map on screen";
            _shownMap.PerformMapClick(new LatLng(latitude, longitude));
            return null;
        }

        sealed class MapReady : Java.Lang.Object, IOnMapReadyCallback
        {
            readonly Action<GoogleMap> _ready;

            public MapReady(Action<GoogleMap> ready) { _ready = ready; }

            public void OnMapReady(GoogleMap googleMap) => _ready(googleMap);
        }
    }
}
