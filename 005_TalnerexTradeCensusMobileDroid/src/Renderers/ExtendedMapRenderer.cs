/*
 * Renders ExtendedMap on Google Maps. A tap reports the tapped position to the element and places
 * a single marker. A change to the position property drops the marker at CurrentPosition and moves
 * the camera there at zoom 18. OnElementChanged requests the native map asynchronously, and
 * OnMapReady stores it and attaches the tap and camera handlers. The first camera change marks the
 * map as ready. Position updates wait on that flag so the pin is not placed before the map exists.
 * The GoogleMap reference and the ready flag are the state these methods share.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Controls;
using Talnerex.TradeCensus.Mobile.Droid;
using Talnerex.TradeCensus.Mobile.Droid.Renderers;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedMap), typeof(ExtendedMapRenderer))]

namespace Talnerex.TradeCensus.Mobile.Droid.Renderers
{
    public class ExtendedMapRenderer : MapRenderer
    {
        /// <summary>
        /// Null until OnMapReady runs. SetPin and ZoomInLocation dereference it.
        /// </summary>
        GoogleMap map;
        /// <summary>
        /// Set to true by the first camera change and never set back to false.
        /// </summary>
        bool _isMapReady;

        public ExtendedMapRenderer(Context context) : base(context)
        {
            try
            {                
                // Prepares Maps factory classes such as BitmapDescriptorFactory, which SetPin
                // uses, before the map itself is ready.
                MapsInitializer.Initialize(context);
            }
            catch (Exception)
            {
                
            }
        }

        protected override void OnMapReady(GoogleMap googleMap)
        {
            map = googleMap;
            if (map != null)
            {
                map.BuildingsEnabled = true;
                map.UiSettings.MyLocationButtonEnabled = true;
                map.MapClick += Control_MapTapped;
                map.CameraChange += MapOnCameraChange;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            // Detaches the tap and camera handlers before the base swaps elements, so the next
            // OnMapReady does not attach them twice.
            if (map != null)
            {
                map.MapClick -= Control_MapTapped;
                map.CameraChange -= MapOnCameraChange;
            }
            base.OnElementChanged(e);

            if (Control != null)
            {
                // This renderer is the callback, so the result arrives in OnMapReady.
                Control.GetMapAsync(this);
            }
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it or observe its exceptions.
        /// </summary>
        protected override async void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Constants.PositionPropertyName)
            {
                var counter = 0;
                // The first camera change counts as the map being ready. After 11 waits of 250 ms
                // (2.75 s) the pin is set anyway, as soon as the map has arrived.
                while (!_isMapReady)
                {
                    // If the map never arrives, the loop keeps waiting until a camera change sets
                    // the flag.
                    if (counter > 10 && map != null)
                    {
                        break;
                    }
                    await Task.Delay(250);
                    counter++;
                }
                // If sender is not an ExtendedMap, this is null and CurrentPositionUpdated throws.
                var extMap = sender as ExtendedMap;
                CurrentPositionUpdated(extMap);
            }
        }

        void Control_MapTapped(object sender, GoogleMap.MapClickEventArgs e)
        {
            var extMap = (ExtendedMap)Element;
            // Taps on a disabled map are ignored. No position is reported and no pin is placed.
            if (!(Element as ExtendedMap).IsEnabled)
            {
                return;
            }
            extMap.OnTap(new Xamarin.Forms.Maps.Position(e.Point.Latitude, e.Point.Longitude));
            SetPin(e.Point.Latitude, e.Point.Longitude);
        }

        /// <summary>
        /// map.Clear removes every existing marker, so at most one pin is shown at a time.
        /// </summary>
        void SetPin(double latitude, double longtitude)
        {
            var position = new Pin() { Label = string.Empty, Position = new Xamarin.Forms.Maps.Position(latitude, longtitude), Type = PinType.Place };
            var markerOpts = new MarkerOptions();
            markerOpts.SetPosition(new LatLng(position.Position.Latitude, position.Position.Longitude));
            markerOpts.SetTitle(position.Label);
            markerOpts.SetSnippet(string.Empty);           
            // The marker uses the EmployeeHome drawable rather than the default pin icon.
            markerOpts.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.EmployeeHome));

            map.Clear();
            map.AddMarker(markerOpts);
        }

        void MapOnCameraChange(object sender, GoogleMap.CameraChangeEventArgs cameraChangeEventArgs)
        {
            _isMapReady = true;
        }

        /// <summary>
        /// Drops the pin at CurrentPosition and then centres the camera on it.
        /// </summary>
        void CurrentPositionUpdated(ExtendedMap map)
        {
            var pos = map.CurrentPosition;
            SetPin(pos.Latitude, pos.Longitude);
            ZoomInLocation(pos.Latitude, pos.Longitude);
        }

        void ZoomInLocation(double latitude, double longtitude)
        {
            var formsMap = (ExtendedMap)Element;
            var mapZoomLevel = (int)18;
            var zoomLevel = 360 / Math.Pow(2, mapZoomLevel);     
            var position = new LatLng(latitude, longtitude);
            // MoveCamera jumps straight to zoom 18 without animation.
            map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(position, mapZoomLevel));
        }
    }
}
