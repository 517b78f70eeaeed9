/*
 * Code-behind for the main page. Its only behaviour is restyling the navigation bar with the navy
 * menu constant whenever the page appears.
 */
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
	public partial class MainPage : BaseView<MainViewModel>
	{
		public MainPage ()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Colours are looked up by key in the application resources on every appearance, so
            // the bar is styled again after returning from another page.
            StyleNavigationBar((Color)Application.Current.Resources[Constants.MainAqua], (Color)Application.Current.Resources[Constants.MainWhite], Constants.MenuMainNavy);
        }
    }
}
