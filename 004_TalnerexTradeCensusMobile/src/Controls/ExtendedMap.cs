/*
 * Xamarin.Forms map that adds a two-way bindable CurrentPosition and a Tapped event.
 * CurrentPosition is typed with the geolocator plugin's Position, not the Maps Position. Callers
 * pass a Maps coordinate to the public OnTap, which wraps it in MapTapEventArgs and raises Tapped
 * through the protected virtual overload that subclasses can override.
 */
using System;
using Talnerex.TradeCensus.Mobile.Events;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Talnerex.TradeCensus.Mobile.Controls
{
    public class ExtendedMap : Map
    {
        public event EventHandler<MapTapEventArgs> Tapped;

        /// <summary>
        /// The default value is null. Because the binding mode is TwoWay, values set on the control
        /// flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty CurrentPositionProperty = BindableProperty.Create("CurrentPosition", typeof(Plugin.Geolocator.Abstractions.Position), typeof(ExtendedMap), null, BindingMode.TwoWay);
        public Plugin.Geolocator.Abstractions.Position CurrentPosition
        {
            get { return (Plugin.Geolocator.Abstractions.Position) GetValue(CurrentPositionProperty); }
            set { SetValue(CurrentPositionProperty, value); }
        }

        public ExtendedMap()
        {

        }

        public ExtendedMap(MapSpan region) : base(region)
        {

        }

        public void OnTap(Xamarin.Forms.Maps.Position coordinate)
        {
            OnTap(new MapTapEventArgs() { Position = coordinate });
        }

        protected virtual void OnTap(MapTapEventArgs e)
        {
            var handler = Tapped;
            handler?.Invoke(this, e);
        }
    }
}
