// Stands in for Xamarin.Forms.Maps.Android (Xamarin.FormsMaps.Init, MapRenderer) and the Google
// Play services maps binding (Android.Gms.Maps, Android.Gms.Maps.Model): a map that keeps its
// camera and markers and reports taps and camera changes. There are no map tiles here; a host
// taps the map through GoogleMap.PerformMapClick.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>The maps here need no setting up (no map service, no saved map state).</summary>
        public static void Init(Android.App.Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    /// <summary>Shows a Forms map in a MapView and moves the camera to the region the map starts at.</summary>
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new MapView(Context));
                }
                Control.GetMapAsync(this);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            OnMapReady(map);
        }

        /// <summary>Shows the map's asked-for region.</summary>
        protected virtual void OnMapReady(GoogleMap map)
        {
            if (map == null)
            {
                return;
            }
            MoveToRegion(Element.LastMoveToRegion);
        }

        void MoveToRegion(MapSpan span)
        {
            if (NativeMap == null || span == null)
            {
                return;
            }
            var zoom = (float)Math.Log(360.0 / Math.Max(span.LongitudeDegrees, 1e-9), 2);
            NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(span.Center.Latitude, span.Center.Longitude), zoom));
        }
    }
}

namespace Android.Gms.Maps
{
    using Android.Views;
    using Android.Widget;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public static class MapsInitializer
    {
        internal static bool IsInitialized { get; private set; }

        public static int Initialize(Context context)
        {
            IsInitialized = true;
            return 0;
        }
    }

    /// <summary>The view of one map; the map is handed out, after it is loaded, on the main thread.</summary>
    public class MapView : FrameLayout
    {
        GoogleMap _map;

        public MapView(Context context) : base(context)
        {
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            var map = _map ?? (_map = new GoogleMap());
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                callback.OnMapReady(map);
                map.OnLoaded();
            });
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(CameraPosition position)
        {
            Position = position;
        }

        internal CameraPosition Position { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(new CameraPosition(latLng, zoom));
    }

    /// <summary>A map: camera, markers, and the click and camera-change events.</summary>
    public class GoogleMap : Java.Lang.Object
    {
        readonly List<Marker> _markers = new List<Marker>();
        bool _loaded;

        public bool BuildingsEnabled { get; set; }

        public UiSettings UiSettings { get; } = new UiSettings();

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);

        /// <summary>The markers on the map (for the host's screen).</summary>
        public IReadOnlyList<Marker> Markers => _markers;

        public event EventHandler<MapClickEventArgs> MapClick;

        [Obsolete("deprecated")]
        public event EventHandler<CameraChangeEventArgs> CameraChange;

        public void Clear() => _markers.Clear();

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options.Position, options.Title);
            _markers.Add(marker);
            return marker;
        }

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Position;
            RaiseCameraChange();
        }

        /// <summary>A tap on the map at a point (the host's tap).</summary>
        public void PerformMapClick(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        /// <summary>The first frame of a map reports its camera once.</summary>
        internal void OnLoaded()
        {
            if (!_loaded)
            {
                _loaded = true;
                RaiseCameraChange();
            }
        }

#pragma warning disable CS0618
        void RaiseCameraChange() => CameraChange?.Invoke(this, new CameraChangeEventArgs());
#pragma warning restore CS0618

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point)
            {
                Point = point;
            }

            public LatLng Point { get; }
        }

        public class CameraChangeEventArgs : EventArgs
        {
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }

        public float Zoom { get; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId)
        {
            if (!MapsInitializer.IsInitialized)
            {
                throw new Java.Lang.IllegalStateException("IBitmapDescriptorFactory is not initialized");
            }
            return new BitmapDescriptor();
        }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }

        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        // Snippets and icons are not drawn on this device's text screen.
        public MarkerOptions SetSnippet(string snippet) => this;
        public MarkerOptions SetIcon(BitmapDescriptor icon) => this;
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(LatLng position, string title)
        {
            Position = position;
            Title = title;
        }

        public LatLng Position { get; }
        public string Title { get; }
    }
}
