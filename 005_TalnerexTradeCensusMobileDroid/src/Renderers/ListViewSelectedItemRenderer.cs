/*
 * Registers a renderer for CheckableViewCell that adds no members, so cells behave as they do
 * under the base ViewCellRenderer.
 */
using Android.Content;
using Android.Views;
using Talnerex.TradeCensus.Mobile.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Talnerex.TradeCensus.Mobile.Controls.CheckableViewCell), typeof(ListViewSelectedItemRenderer))]

namespace Talnerex.TradeCensus.Mobile.Droid.Renderers
{
    public class ListViewSelectedItemRenderer : ViewCellRenderer
    {
    }
}
