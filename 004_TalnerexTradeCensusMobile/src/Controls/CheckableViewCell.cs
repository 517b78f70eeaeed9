using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Controls
{
    /// <summary>
    /// List cell with its own platform renderer for the selected state.
    /// </summary>
    public class CheckableViewCell : ViewCell
    {
    }
}
