// Stand-in for the Xamarin.Forms.Maps package (the shared part; the Android renderer is in the Android
// stand-in): the Map view with the region it starts at, Pin, PinType, Position and MapSpan.
using System;

namespace Xamarin.Forms.Maps
{
    /// <summary>A map view.</summary>
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), default(bool));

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

        /// <summary>The region asked for through the constructor.</summary>
        public MapSpan LastMoveToRegion { get; }
    }

    /// <summary>The kind of a pin.</summary>
    public enum PinType
    {
        Place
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

    /// <summary>A region of the map: its centre and its width in degrees.</summary>
    public sealed class MapSpan
    {
        private const double EarthCircumferenceKm = 6371 * 2 * Math.PI;
        private const double MinimumRangeDegrees = 0.001 / EarthCircumferenceKm * 360;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumRangeDegrees), 180.0);
        }

        public Position Center { get; }

        public double LongitudeDegrees { get; }
    }
}
