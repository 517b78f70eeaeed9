/*
 * Code-behind for the contact information page, which passes an optional parameter to its base
 * view. It styles the navigation bar with a white menu constant on appearing and clears list
 * selection after each tap.
 */
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    public partial class ContactInformationPage : BaseView<ContactInformationPageViewModel>
    {
        /// <summary>
        /// Chains with a null parameter, so both constructors go through the same base setup and
        /// InitializeComponent call.
        /// </summary>
        public ContactInformationPage() : this(null)
        {
        }

        public ContactInformationPage(object parameter) : base(parameter)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            StyleNavigationBar((Color)Application.Current.Resources[Constants.MainAqua], (Color)Application.Current.Resources[Constants.MainWhite], Constants.MenuMainWhite);
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            // Resetting SelectedItem removes the row highlight. The tap itself is not forwarded to
            // the view model.
            var selectedItem = sender as ListView;
            if (selectedItem != null)
                selectedItem.SelectedItem = null;
        }
    }
}
