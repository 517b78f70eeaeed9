using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Views.Main;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Views
{
    /// <summary>
    /// The application page once set up: the side menu as flyout and the home page in a
    /// NavigationPage as detail.
    /// </summary>
    public class MasterDetailView : MasterDetailPage
    {
        public MasterDetailView()
        {
            Title = Constants.MasterDetailViewTitle;
            Flyout = new MenuPage();
            Detail = new NavigationPage(new MainPage());
        }

        /// <summary>
        /// Makes the page the root of a new detail navigation and closes the menu.
        /// </summary>
        internal static void ShowAsDetail(Page page)
        {
            MasterDetailPage masterDetailPage = (MasterDetailPage)Application.Current.MainPage;
            masterDetailPage.Detail = new NavigationPage(page);
            masterDetailPage.IsPresented = false;
        }
    }
}
