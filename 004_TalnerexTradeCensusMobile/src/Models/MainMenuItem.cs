using System;
using System.Windows.Input;
using Talnerex.TradeCensus.Mobile.Views.Main;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Representation of a menu list item in Master Detail Control.
    /// Designed to encapsulate relevant Meny item information.
    /// </summary>
    public class MainMenuItem
    {
        /// <summary>
        /// Plain data holder for a menu entry. Setting these properties raises no change
        /// notification.
        /// </summary>
        public FileImageSource Icon { get; set; }
        public string Text { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public Type PageType { get; set; }
        public Color NavigationBarColor { get; set; }
        public bool ClearNavigationStack { get; set; }
    }
}
