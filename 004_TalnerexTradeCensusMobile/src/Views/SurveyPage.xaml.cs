using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyPage : BaseView<SurveyPageViewModel>
    {
        /// <summary>
        /// Opens the page with a null parameter, exactly as calling the other constructor with
        /// null.
        /// </summary>
        public SurveyPage() : this(null)
        {
        }

        /// <summary>
        /// The parameter is the Survey to take, or a ResumeSurveyContainer to resume one.
        /// </summary>
        public SurveyPage(object parameter) : base(parameter)
        {
            InitializeComponent();
        }

        void Option_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The option's own IsSelected shows the choice, so the row highlight is cleared.
            ViewModel.SelectOption(e.Item as SurveyQuestionOption);
            ((ListView)sender).SelectedItem = null;
        }
    }
}
