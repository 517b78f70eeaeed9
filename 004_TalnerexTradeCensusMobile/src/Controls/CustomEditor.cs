using System.Windows.Input;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Controls
{
    /// <summary>
    /// Editor whose Command the platform renderer runs when the keyboard action key is pressed.
    /// </summary>
    public class CustomEditor : Editor
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CustomEditor), null);
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
