using System;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views.Main
{
    /// <summary>
    /// The side menu: user, organization and last sync, the items of the page on screen and the
    /// bottom items; four taps on the title export the database.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : BaseView<MenuViewModel>
    {
        public MenuPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only loads: the menu does not announce itself, or it would show its own items instead of
        /// those of the page on screen.
        /// </summary>
        protected override void OnAppearing()
        {
            ViewModel.LoadView();
        }

        /// <summary>
        /// An item with a command runs it; any other opens its page, as a new root when the item
        /// clears the navigation stack, else on top of the current page.
        /// </summary>
        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            MainMenuItem item = e.Item as MainMenuItem;
            if (item == null)
                return;

            if (item.Command != null)
            {
                item.Command.Execute(item.CommandParameter);
            }
            else if (item.ClearNavigationStack)
            {
                MasterDetailView.ShowAsDetail((Page)Activator.CreateInstance(item.PageType));
            }
            else
            {
                MasterDetailPage masterDetailPage = (MasterDetailPage)Parent;
                masterDetailPage.IsPresented = false;
                await masterDetailPage.Detail.Navigation.PushAsync((Page)Activator.CreateInstance(item.PageType));
            }
        }
    }
}
