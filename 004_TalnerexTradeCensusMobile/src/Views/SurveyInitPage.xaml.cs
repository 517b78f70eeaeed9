using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyInitPage : BaseView<SurveyInitializationViewModel>
    {
        /// <summary>
        /// Starts a new survey.
        /// </summary>
        public SurveyInitPage() : this(null)
        {
        }

        /// <summary>
        /// The parameter is a Survey to reopen or a Prospect to start a prefilled survey for.
        /// </summary>
        public SurveyInitPage(object parameter) : base(parameter)
        {
            InitializeComponent();
        }
    }
}
