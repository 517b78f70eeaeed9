using Ninject;
using Ninject.Modules;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.Views;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile
{
    /// <summary>
    /// The Forms application: builds the container from the app and platform modules, applies
    /// pending updates, then opens the page the synchronization state asks for.
    /// </summary>
    public partial class App : Application
    {
        public App(string surveyId, string questionId, INinjectModule platformModule)
        {
            // A survey open when the app was ended is reopened by the home page.
            ResumeSurveyId = surveyId;
            ResumeQuestionId = questionId;
            Container = new StandardKernel(new DependencyContainer(), platformModule);

            InitializeComponent();

            Start();
        }

        public static IKernel Container { get; private set; }

        public static string ResumeSurveyId { get; set; }

        public static string ResumeQuestionId { get; set; }

        public static bool AppIsInBackground { get; set; }

        /// <summary>
        /// Updates run before the context is initialized, while the stored version is still the
        /// one of the build that wrote the data.
        /// </summary>
        private async void Start()
        {
            IAppUpdateService appUpdateService = Container.Get<IAppUpdateService>();
            await appUpdateService.CheckApplicationUpdates();
            await appUpdateService.ForcedLogout();

            switch (await Container.Get<ISynchronizationContext>().InitializeAsync())
            {
                case SynchronizationStatus.OrganizationRequired:
                    // LoginPage hides the bar of the NavigationPage that lets it open the next page.
                    MainPage = new NavigationPage(new LoginPage());
                    break;
                case SynchronizationStatus.SynchronizationRequired:
                    MainPage = new SynchronizationPage();
                    break;
                default:
                    MainPage = new MasterDetailView();
                    break;
            }
        }
    }
}
