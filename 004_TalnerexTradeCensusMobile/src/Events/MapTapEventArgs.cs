/*
 * Carries the map position where a tap happened, for tap event handlers.
 */
using System;
using Xamarin.Forms.Maps;

namespace Talnerex.TradeCensus.Mobile.Events
{
    public class MapTapEventArgs : EventArgs
    {
        public Position Position { get; set; }
    }
}
