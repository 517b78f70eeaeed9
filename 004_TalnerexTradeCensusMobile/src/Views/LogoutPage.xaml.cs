/*
 * Code-behind for the logout page, which turns off the navigation bar when the page is shown
 * inside a NavigationPage.
 */
using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    public partial class LogoutPage : BaseView<LogoutViewModel>
	{
		public LogoutPage ()
		{
			InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);
        }
	}
}
