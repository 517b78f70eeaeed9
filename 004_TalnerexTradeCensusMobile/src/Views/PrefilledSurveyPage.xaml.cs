/*
 * Code-behind for the prefilled survey list, where rows are prospects rather than surveys. It
 * restyles the navigation bar on appearing and hands the tapped prospect to the view model.
 */
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    public partial class PrefilledSurveyPage : BaseView<PrefilledSurveyPageViewModel>
	{
		public PrefilledSurveyPage ()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            StyleNavigationBar((Color)Application.Current.Resources[Constants.MainAqua], (Color)Application.Current.Resources[Constants.MainWhite], Constants.MenuMainNavy);
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The as cast gives null for any item that isn't a Prospect, and SelectionChanged
            // receives that null.
            var selectedProspect = e.Item as Prospect;
            ViewModel.SelectionChanged(selectedProspect);
        }
    }
}
