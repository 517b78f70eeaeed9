/*
 * Three view models drive the survey lists and the choice of organization. The draft and rework
 * view models clear and refill an observable collection from ISurveyService on Load, newest first,
 * and mark its final row. They also set an availability flag that feeds two opposite message
 * properties. Their SelectionChanged marks one survey as selected, loads its template if it is
 * missing, and navigates to the next page. SelectOrganizationViewModel lists organizations from
 * the synchronization context or the external user service and writes the user type to
 * configuration; SelectOrganization reads it back to decide whether an access token is needed
 * before synchronization starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Talnerex.SEM.Platform;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.Discovery;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.ExceptionTypes;
using Talnerex.TradeCensus.Mobile.Extensions;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Interfaces;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.Views;
using Xamarin.Forms;
using EnumeratorType = Talnerex.TradeCensus.Mobile.Models.Enums.EnumeratorType;
using IDialogService = Talnerex.TradeCensus.Mobile.Services.Interfaces.IDialogService;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    public class DraftSurveyPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Compared with the logged-in user's TradeCensusRole to switch both the survey query in
        /// Load and the navigation target in SelectionChanged.
        /// </summary>
        private const int BackCheckerRole = 431830001;

        private readonly ISurveyService _surveyService;
        private bool _draftSurveyAvailable;
        private readonly ICurrentUserService _currentUserService;

        public DraftSurveyPageViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, ISurveyService surveyService, IDialogService dialogService, IDocumentContext documentContext, IProspectService prospectService, ICurrentUserService currentUserService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            _surveyService = surveyService;
            _currentUserService = currentUserService;
            DraftSurveys = new ObservableCollection<Survey>();
        }

        public ObservableCollection<Survey> DraftSurveys { get; set; }

        /// <summary>
        /// Always equals DraftSurveyAvailable, because MessageOnNoDraftSurvey is its negation, so
        /// exactly one of the two message properties is true at any time.
        /// </summary>
        public bool MessageOnDraftSurveysAvailable
        {
            get { return DraftSurveyAvailable && !MessageOnNoDraftSurvey; }
        }

        public bool MessageOnNoDraftSurvey
        {
            get { return !DraftSurveyAvailable; }
        }

        public bool DraftSurveyAvailable
        {
            get { return _draftSurveyAvailable; }
            // Raises change notifications only for the two derived message properties, which have
            // no setters of their own; bindings to these properties refresh only through this
            // setter.
            set
            {
                _draftSurveyAvailable = value;
                NotifyPropertyChanged("MessageOnDraftSurveysAvailable");
                NotifyPropertyChanged("MessageOnNoDraftSurvey");
            }
        }

        /// <summary>
        /// Does nothing when no user is logged in, so selection cannot proceed without a user.
        /// Clearing IsSelected on every item first keeps at most one survey marked selected.
        /// </summary>
        public async void SelectionChanged(Survey selectedSurvey)
        {
            IUser user = await _currentUserService.GetCurrentLoggedInUser();
            if (user == null || selectedSurvey == null || DraftSurveys == null)
                return;

            foreach (Survey survey in DraftSurveys)
            {
                survey.IsSelected = false;
            }
            selectedSurvey.IsSelected = true;

            // The fetched template is stored on the survey, so selecting the same survey again
            // skips the service call.
            if (selectedSurvey.Template == null)
            {
                selectedSurvey.Template = await _surveyService.GetSurveyTemplateById(selectedSurvey.TemplateId);
            }

            // The 100 ms pause happens on every selection, including when the template was already
            // present.
            await Task.Delay(100);

            // Back-checker users go to ContactInformationPage and all other roles go to
            // SurveyInitPage, both with the same survey object.
            if (user.TradeCensusRole == BackCheckerRole)
            {
                Navigate(typeof(ContactInformationPage), selectedSurvey, false);
            }
            else
            {
                Navigate(typeof(SurveyInitPage), selectedSurvey, false);
            }
        }

        /// <summary>
        /// The collection is cleared before the user lookup, so with no logged-in user or a null
        /// query result the list stays empty. In those cases DraftSurveyAvailable keeps its
        /// previous value.
        /// </summary>
        protected override async void Load()
        {
            base.Load();
            DraftSurveys.Clear();

            IUser user = await _currentUserService.GetCurrentLoggedInUser();
            if (user == null)
                return;

            IEnumerable<Survey> draftSurveys;
            // Back-checker users see surveys whose back-check status is Draft; everyone else sees
            // surveys whose survey status is Draft.
            if (user.TradeCensusRole == BackCheckerRole)
                draftSurveys = await _surveyService.GetSurveysByBackCheckStatus(Models.Enums.Survey.BackCheckStatusCode.Draft);
            else
                draftSurveys = await _surveyService.GetSurveysByState(Models.Enums.Survey.StatusCode.Draft);

            if (draftSurveys == null)
                return;

            foreach (Survey survey in draftSurveys.OrderByDescending(s => s.CreatedOn))
            {
                DraftSurveys.Add(survey);
            }

            // Because the list is sorted newest first, LastOrDefault is the oldest survey; it is
            // flagged IsLastEntry so the list item can render as the final row. On an empty result
            // nothing is flagged and the no-survey message shows.
            Survey entry = DraftSurveys.LastOrDefault();
            DraftSurveyAvailable = entry != null;
            if (entry != null)
            {
                entry.IsLastEntry = true;
            }
        }
    }

    public class ReworkSurveyPageViewModel : BaseViewModel
    {
        private readonly ISurveyService _surveyService;
        private bool _reworkSurveyAvailable;

        public ReworkSurveyPageViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, ISurveyService surveyService, IDialogService dialogService, IDocumentContext documentContext, IProspectService prospectService, ICurrentUserService currentUserService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            _surveyService = surveyService;
            ReworkSurveys = new ObservableCollection<Survey>();
        }

        public bool ReworkSurveyAvailable
        {
            get { return _reworkSurveyAvailable; }
            set
            {
                _reworkSurveyAvailable = value;
                NotifyPropertyChanged("MessageOnReworkSurveysAvailable");
                NotifyPropertyChanged("MessageOnNoReworkSurvey");
            }
        }

        public bool MessageOnReworkSurveysAvailable
        {
            get { return ReworkSurveyAvailable && !MessageOnNoReworkSurvey; }
        }

        public bool MessageOnNoReworkSurvey
        {
            get { return !ReworkSurveyAvailable; }
        }

        public ObservableCollection<Survey> ReworkSurveys { get; set; }

        /// <summary>
        /// Unlike the draft page, this needs no logged-in user and always navigates to
        /// SurveyInitPage.
        /// </summary>
        public async void SelectionChanged(Survey selectedSurvey)
        {
            if (selectedSurvey == null || ReworkSurveys == null)
                return;

            foreach (Survey survey in ReworkSurveys)
            {
                survey.IsSelected = false;
            }
            selectedSurvey.IsSelected = true;

            if (selectedSurvey.Template == null)
            {
                selectedSurvey.Template = await _surveyService.GetSurveyTemplateById(selectedSurvey.TemplateId);
            }

            await Task.Delay(100);
            Navigate(typeof(SurveyInitPage), selectedSurvey, false);
        }

        /// <summary>
        /// Shows surveys whose status is Rejected, sorted by CreatedOn, newest first.
        /// </summary>
        protected override async void Load()
        {
            base.Load();
            ReworkSurveys.Clear();

            IEnumerable<Survey> reworkSurveys = await _surveyService.GetSurveysByState(Models.Enums.Survey.StatusCode.Rejected);
            if (reworkSurveys == null)
                return;

            foreach (Survey survey in reworkSurveys.OrderByDescending(s => s.CreatedOn))
            {
                // Comments are cut in place on the survey object to their first 75 characters; for
                // example, a 120-character comment keeps characters 0–74. Null, blank or short
                // comments are left as they are.
                if (!string.IsNullOrWhiteSpace(survey.Comments) && survey.Comments.Length > 75)
                {
                    survey.Comments = survey.Comments.Substring(0, 75);
                }
                ReworkSurveys.Add(survey);
            }

            // As on the draft page, the oldest survey ends up last and gets IsLastEntry; an empty
            // result sets ReworkSurveyAvailable to false.
            Survey entry = ReworkSurveys.LastOrDefault();
            ReworkSurveyAvailable = entry != null;
            if (entry != null)
            {
                entry.IsLastEntry = true;
            }
        }
    }

    public class SelectOrganizationViewModel : BaseViewModel
    {
        /// <summary>
        /// An organization whose FriendlyName contains either of these texts is preselected after
        /// loading.
        /// </summary>
        private const string TestInternalInstanceName = "SEM DEV TST 2016";
        private const string TestExternalInstanceName = "Test Environment";

        private readonly ISynchronizationContext _synchronizationContext;
        private readonly ICurrentUserService _currentUserService;
        private readonly IConfigurationService _configurationService;
        private readonly IExternalUserService _externalUserService;
        private Organization _selectedOrganization;

        public SelectOrganizationViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, ICurrentUserService currentUserService, IDialogService dialogService, IConfigurationService configurationService, IExternalUserService externalUserService, IDocumentContext documentContext, IProspectService prospectService, ISurveyService surveyService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            _synchronizationContext = synchronizationContext;
            _currentUserService = currentUserService;
            _configurationService = configurationService;
            SelectOrganizationCommand = new Command(SelectOrganization);
            _externalUserService = externalUserService;
        }

        public ICommand SelectOrganizationCommand { get; set; }

        public ObservableCollection<Organization> Organizations { get; set; }

        public Organization SelectedOrganization
        {
            get { return _selectedOrganization; }
            set
            {
                _selectedOrganization = value;
                NotifyPropertyChanged("SelectedOrganization");
            }
        }

        /// <summary>
        /// Initialization of the synchronization context is awaited before organizations are
        /// loaded, so it is complete when GetOrganizationsAsync runs on the internal path.
        /// </summary>
        protected override async void Load()
        {
            await _synchronizationContext.InitializeAsync();
            await LoadOrganizations();
        }

        private async Task LoadOrganizations()
        {
            Loading = true;
            try
            {
                // Only a configured value of Internal takes the internal path; a missing value or
                // any other value falls to the external path. The chosen type is then written
                // back, so a missing setting becomes External for SelectOrganization.
                EnumeratorType? typeOfUser = _configurationService.GetEnumFromConfiguration<EnumeratorType>(Constants.EnumeratorTypeKey);
                IList<Organization> orgs;
                if (typeOfUser == EnumeratorType.Internal)
                {
                    orgs = await _synchronizationContext.GetOrganizationsAsync();
                    _configurationService.SetConfiguration(Constants.EnumeratorTypeKey, EnumeratorType.Internal.ToString());
                }
                else
                {
                    List<ExternalOrganization> externalOrganizations = await _externalUserService.RetrieveOrganizations();
                    orgs = MapToOrganizations(externalOrganizations);
                    _configurationService.SetConfiguration(Constants.EnumeratorTypeKey, EnumeratorType.External.ToString());
                }

                if (orgs != null)
                {
                    // The property is replaced rather than filled, and it raises no notification
                    // itself, so the explicit NotifyPropertyChanged is what updates the binding.
                    Organizations = new ObservableCollection<Organization>(orgs.OrderBy(o => o.FriendlyName));
                    NotifyPropertyChanged("Organizations");
                    // Searches the unsorted list and picks the first match; with no match
                    // SelectedOrganization becomes null and SelectOrganization returns at once
                    // until the user picks one.
                    SelectedOrganization = orgs.FirstOrDefault(org => org.FriendlyName.Contains(TestInternalInstanceName) || org.FriendlyName.Contains(TestExternalInstanceName));
                }
            }
            catch (HttpRequestException httpEx)
            {
                UserDialogService.Alert(httpEx.Message);
            }
            catch (Exception ex)
            {
                UserDialogService.Alert(ex.Message);
            }
            // Runs after both success and a caught failure, so the busy indicator is cleared
            // either way.
            Loading = false;
        }

        /// <summary>
        /// Each failure shows an alert, clears Loading and returns, so the main page is replaced
        /// only after every step has succeeded.
        /// </summary>
        private async void SelectOrganization()
        {
            if (SelectedOrganization == null)
                return;

            Loading = true;

            EnumeratorType? typeOfUser = _configurationService.GetEnumFromConfiguration<EnumeratorType>(Constants.EnumeratorTypeKey);
            if (typeOfUser == EnumeratorType.External)
            {
                try
                {
                    // A missing business unit id is thrown here and caught by the catch just
                    // below, so it shows as an alert without reaching token retrieval.
                    if (!SelectedOrganization.CRMBusinessUnitId.HasValue)
                    {
                        throw new TradeCensusFunctionalException(Resources.Resources.UserBusinessUnitNotAssigned);
                    }
                    // The access token is requested before synchronization is initialized with the
                    // selected organization, and only for external users.
                    await _externalUserService.RetrieveAccessToken(SelectedOrganization.WebApiUrl, SelectedOrganization.CRMBusinessUnitId.Value);
                }
                catch (Exception ex)
                {
                    UserDialogService.Alert(ex.Message);
                    Loading = false;
                    return;
                }
            }

            try
            {
                await _synchronizationContext.InitializeAsync(SelectedOrganization);
                // Its return value is not used; only an exception thrown here stops the flow, and
                // a TradeCensusFunctionalException is shown with its own message.
                await _currentUserService.HasCurrentUserTCTerritoryAssignedAsync();
                IUser currentUser = await _currentUserService.GetCurrentLoggedInUser();
                // A user with no Trade Census role cannot continue even if the territory check
                // passed.
                if (!currentUser.TradeCensusRole.HasValue)
                {
                    UserDialogService.Alert(Resources.Resources.ErrorMessageTradeCensusRoleNotDefined);
                    Loading = false;
                    return;
                }
            }
            catch (TradeCensusFunctionalException territoryException)
            {
                UserDialogService.Alert(territoryException.Message);
                Loading = false;
                return;
            }
            catch (HttpRequestException httpEx)
            {
                UserDialogService.Alert(httpEx.Message);
                Loading = false;
                return;
            }
            catch (Exception ex)
            {
                UserDialogService.Alert(ex.Message);
                Loading = false;
                return;
            }

            // Setting MainPage swaps the whole root page rather than pushing onto the navigation
            // stack.
            Application.Current.MainPage = new SynchronizationPage();
            Loading = false;
        }

        /// <summary>
        /// A null input gives null, which LoadOrganizations treats as having no list to show.
        /// </summary>
        private List<Organization> MapToOrganizations(List<ExternalOrganization> externalOrganizations)
        {
            return externalOrganizations != null
                ? externalOrganizations.Select(MapToOrganization).ToList()
                : null;
        }

        /// <summary>
        /// Guid.Parse throws on a missing or malformed CRMUniqueId; the exception reaches
        /// LoadOrganizations' general catch, so one bad entry stops the whole list and shows an
        /// alert instead.
        /// </summary>
        private Organization MapToOrganization(ExternalOrganization externalOrganizations)
        {
            return new Organization
            {
                FriendlyName = externalOrganizations.Name,
                UniqueName = externalOrganizations.CRMUniqueName,
                ApiUrl = externalOrganizations.CRMApiEndpoint,
                Id = Guid.Parse(externalOrganizations.CRMUniqueId),
                Url = externalOrganizations.CRMEndpoint,
                CRMBusinessUnitId = externalOrganizations.CRMBusinessUnitId
            };
        }
    }
}
