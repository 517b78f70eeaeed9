/*
 * Code-behind for the draft survey list. It restyles the navigation bar on each appearance and
 * sends the tapped survey to the view model's SelectionChanged.
 */
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    public partial class DraftSurveyPage : BaseView<DraftSurveyPageViewModel>
    {
		public DraftSurveyPage ()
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
            // A tapped item that isn't a Survey becomes null here and is still handed to
            // SelectionChanged.
            var selectedSurvey = e.Item as Survey;
            ViewModel.SelectionChanged(selectedSurvey);
        }
    }

}
