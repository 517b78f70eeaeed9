using Ninject;
using Ninject.Parameters;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Views
{
    /// <summary>
    /// Base of every page: its view model T comes from the container with this page's navigation,
    /// receives the page parameter, loads when the page appears and tells the side menu which
    /// items to show.
    /// </summary>
    public class BaseView<T> : ContentPage where T : BaseViewModel
    {
        public BaseView() : this(null)
        {
        }

        public BaseView(object parameter)
        {
            ViewModel = App.Container.Get<T>(new ConstructorArgument("navigation", Navigation));
            BindingContext = ViewModel;
            ViewModel.Initialize(parameter);
        }

        public T ViewModel { get; }

        /// <summary>
        /// The menu subscriber takes the sender as the view model whose items it shows.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.LoadView();
            MessagingCenter.Send<object>(ViewModel, Constants.MenuItemChangeEventNaming);
        }

        /// <summary>
        /// Colours the navigation bar this page sits in and sets the menu icon of the side menu.
        /// </summary>
        protected void StyleNavigationBar(Color barBackground, Color barText, string menuIconFile)
        {
            if (Parent is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = barBackground;
                navigationPage.BarTextColor = barText;
            }
            if (Application.Current.MainPage is MasterDetailPage masterDetailPage)
            {
                masterDetailPage.Flyout.IconImageSource = ImagePathHelper.GetImagePath(menuIconFile);
            }
        }
    }
}
