// Stand-in for the Xamarin.Forms.Maps package (the shared part; the Android renderer is in the Android
// stand-in): the Map view with its region and pins, Pin, PinType, Position, MapSpan and Distance. As in the
// real package, MoveToRegion keeps the region and sends it to the renderer as the "MapMoveToRegion" message,
// and the renderer reports what it shows through SetVisibleRegion.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>A map view.</summary>
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), default(bool));

        private readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();

        public Map() : this(new MapSpan(new Position(41.890202, 12.492049), 0.1, 0.1))
        {
        }

        public Map(MapSpan region)
        {
            LastMoveToRegion = region;
            VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        public bool IsShowingUser
        {
            get { return (bool)GetValue(IsShowingUserProperty); }
            set { SetValue(IsShowingUserProperty, value); }
        }

        public IList<Pin> Pins => _pins;

        /// <summary>The region last asked for through the constructor or MoveToRegion.</summary>
        public MapSpan LastMoveToRegion { get; private set; }

        /// <summary>The region the renderer shows.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
            {
                throw new ArgumentNullException(nameof(mapSpan));
            }
            LastMoveToRegion = mapSpan;
            MessagingCenter.Send(this, "MapMoveToRegion", mapSpan);
        }

        /// <summary>Called by the renderer when the shown region changes.</summary>
        public void SetVisibleRegion(MapSpan value)
        {
            if (VisibleRegion == value)
            {
                return;
            }
            OnPropertyChanging(nameof(VisibleRegion));
            VisibleRegion = value;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }

    /// <summary>The kind of a pin.</summary>
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    /// <summary>A pin on the map.</summary>
    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), default(PinType));

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public PinType Type
        {
            get { return (PinType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }

    /// <summary>A point on the earth, latitude and longitude in degrees.</summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>A length on the earth.</summary>
    public struct Distance
    {
        private const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    /// <summary>A region of the map: its centre and its height and width in degrees.</summary>
    public sealed class MapSpan
    {
        private const double EarthCircumferenceKm = 6371 * 2 * Math.PI;
        private const double MinimumRangeDegrees = 0.001 / EarthCircumferenceKm * 360;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, MinimumRangeDegrees), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumRangeDegrees), 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>The region around a centre that reaches the radius in each direction.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeCircumferenceKm = EarthCircumferenceKm * Math.Cos(center.Latitude * Math.PI / 180.0);
            return new MapSpan(center, 2 * radius.Kilometers / EarthCircumferenceKm * 360, 2 * radius.Kilometers / latitudeCircumferenceKm * 360);
        }
    }
}
