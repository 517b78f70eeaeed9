/*
 * Code-behind for the login page, which turns off the navigation bar when the page is shown inside
 * a NavigationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talnerex.TradeCensus.Mobile.ViewModels;

namespace Talnerex.TradeCensus.Mobile.Views
{
    public partial class LoginPage : BaseView<LoginViewModel>
	{
		public LoginPage ()
		{
			InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);
        }
	}
}
