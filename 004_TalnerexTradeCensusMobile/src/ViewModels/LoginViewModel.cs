/*
 * Two commands decide whether the user signs in as Internal or External. Each command stores its
 * choice in configuration through SelectUserType and then pushes SelectOrganizationView. The value
 * is written before the navigation, so it is already available when the next view opens.
 */
using System.Windows.Input;
using Talnerex.SEM.Platform;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.Views;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    /// <summary>
    /// Lets the user say whether they sign in as an internal or an external user; the choice is
    /// stored for the organization selection that opens next.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private readonly IConfigurationService _configurationService;

        public LoginViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, Services.Interfaces.IDialogService dialogService, IDocumentContext documentContext, IProspectService prospectService, ICurrentUserService currentUserService, ISurveyService surveyService, IConfigurationService configurationService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            _configurationService = configurationService;
            InternalUserCommand = new Command(() => SelectUserType(EnumeratorType.Internal));
            ExternalUserCommand = new Command(() => SelectUserType(EnumeratorType.External));
        }

        public ICommand InternalUserCommand { get; }

        public ICommand ExternalUserCommand { get; }

        private void SelectUserType(EnumeratorType enumeratorType)
        {
            // The enum's name is stored as text, for example "Internal", under
            // Constants.EnumeratorTypeKey, so whatever reads the setting must parse it back from
            // that name.
            _configurationService.SetConfiguration(Constants.EnumeratorTypeKey, enumeratorType.ToString());
            Navigate(typeof(SelectOrganizationView));
        }
    }
}
