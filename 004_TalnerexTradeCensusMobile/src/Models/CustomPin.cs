/*
 * Pairs a Xamarin.Forms map pin with a string id and a url.
 */
using Xamarin.Forms.Maps;

namespace Talnerex.TradeCensus.Mobile.Models
{
    public class CustomPin
    {
        public Pin Pin { get; set; }
        public string Id { get; set; }
        public string Url { get; set; }
    }
}
