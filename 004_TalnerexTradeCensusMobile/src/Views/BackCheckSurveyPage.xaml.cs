/*
 * Code-behind for a survey list page that restyles the navigation bar each time the page appears
 * and passes the survey the user tapped to the view model's SelectionChanged.
 */
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    public partial class BackCheckSurveyPage : BaseView<BackCheckSurveyPageViewModel>
	{
		public BackCheckSurveyPage ()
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
            // The as cast yields null when the tapped item isn't a Survey, and that null is still
            // passed on to SelectionChanged.
            var selectedSurvey = e.Item as Survey;
            ViewModel.SelectionChanged(selectedSurvey);
        }
    }

}
