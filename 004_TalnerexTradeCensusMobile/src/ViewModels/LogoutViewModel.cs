using System;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.Views;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    /// <summary>
    /// Logs the user out once confirmed: signs out, deletes the local data and settings, forgets
    /// the stored documents and the user's sync jobs, then opens the login page.
    /// </summary>
    public class LogoutViewModel : BaseViewModel
    {
        private readonly ISynchronizationContext _synchronizationContext;
        private readonly IDocumentContext _documentContext;

        public LogoutViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, IDialogService dialogService, IDocumentContext documentContext, IProspectService prospectService, ICurrentUserService currentUserService, ISurveyService surveyService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            _synchronizationContext = synchronizationContext;
            _documentContext = documentContext;
        }

        /// <summary>
        /// A refusal goes back to the application; a failed reset is reported and does the same.
        /// </summary>
        protected override async void Load()
        {
            base.Load();
            if (!await UserDialogService.ConfirmAsync(Resources.Resources.LogoutCommandConfirmationMessage, Resources.Resources.LogoutCommandConfirmationTitle,
                Resources.Resources.LogoutCommandOkButtonText, Resources.Resources.LogoutCommandCancelButtonText))
            {
                Application.Current.MainPage = new MasterDetailView();
                return;
            }

            Loading = true;
            bool loggedOut;
            try
            {
                loggedOut = await _synchronizationContext.Platform.ResetAsync();
                await _documentContext.ResetAsync();
                // The jobs hold the old user's ids; the next sync registers them for the new user.
                _synchronizationContext.Jobs.Clear();
            }
            catch (Exception exception)
            {
                TrackException(exception);
                loggedOut = false;
            }
            Loading = false;

            if (!loggedOut)
            {
                await UserDialogService.AlertAsync(Resources.Resources.LogoutCommandFailedText);
                Application.Current.MainPage = new MasterDetailView();
                return;
            }
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
