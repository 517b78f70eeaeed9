using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums.Survey;
using Talnerex.TradeCensus.Mobile.Models.Interfaces;
using Talnerex.TradeCensus.Mobile.Resources;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.Views;
using Ninject;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.SharePoint.Platform;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    /// <summary>
    /// A view model for the main page of the application.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private readonly ISynchronizationContext _synchronizationContext;
        private readonly IDocumentContext _documentContext;
        private readonly ISurveyService _surveyService;
        private readonly ICurrentUserService _currentUserService;
    
        /// <summary>
        /// Counter for the number of surveys with status = draft
        /// </summary>
        private int _draftSurveyCounter;
    
        /// <summary>
        /// Counter for the number of surveys with status = rework
        /// </summary>
        private int _reworkSurveyCounter;
    
        /// <summary>
        /// Counter for the number of surveys with status = submitted
        /// </summary>
        private int _submittedSurveyCounter;
    
        /// <summary>
        /// Counter for the number to surveys which are not synchronized yet
        /// </summary>
        private int _numberOfSurveysToSync;
    
        /// <summary>
        /// Counter for the number to pictures which are not synchronized yet
        /// </summary>
        private int _numberOfPicturesToSync;
    
        /// <summary>
        /// Stores whether the current user is a backchecker or not
        /// </summary>
        private bool _isBackChecker;
    
        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel" /> class.
        /// </summary>
        /// <param name="navigation">The navigation.</param>
        /// <param name="analyticsService">The analytics service.</param>
        /// <param name="synchronizationContext">The synchronization context.</param>
        /// <param name="surveyService">The survey service.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="documentContext">The document context</param>
        /// <param name="prospectService">The prospect service</param>
        /// <param name="currentUserService">The current user service</param>
        public MainViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, 
                                ISurveyService surveyService, IDialogService dialogService, IDocumentContext documentContext,
                                IProspectService prospectService, ICurrentUserService currentUserService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            // The commands are created before the service fields are assigned. This is harmless
            // because a command runs only when the view invokes it.
            this.SyncCommand = new Command(this.SynchronizationRequested);
            this.CreateSurveyCommand = new Command(NavigateToCreateSurveyPage);
            this.OpenReworkSurveysCommand = new Command(this.NavigateToReworkSurveysPage);
            this.OpenDraftSurveysCommand = new Command(this.NavigateToDraftSurveysPage);
            this.OpenSubmittedSurveysCommand = new Command(this.NavigateToSubmittedSurveysPage);
            this.OpenOverviewMapCommand = new Command(this.NavigateToMapOverviewPage);
            this.OpenPrefilledSurveyCommand = new Command(this.NavigateToPrefilledSurveyPage);
            this.OpenAccomplishmentsCommand = new Command(this.NavigateToAccomplishmentsPage);
            this.RefreshCountersCommand = new Command(this.RefreshCounters);
            this.OpenBackCheckSurveyCommand = new Command(this.NavigateToBackCheckSurveyPage);
    
            // These services are also passed to the base constructor. They are kept here under
            // local names for direct use in this class.
            this._synchronizationContext = synchronizationContext;
            this._documentContext = documentContext;
            this._surveyService = surveyService;
            this._currentUserService = currentUserService;
            // This flag is passed to the base view model, which shows the extra menu information
            // for this page.
            ShowAdditionalMenuInfo = true;
        }
    
        /// <summary>
        /// Gets or sets the command to navigate to the survey creation page.
        /// </summary>
        /// <value>
        /// The command to navigate to the survey creation page.
        /// </value>
        public ICommand CreateSurveyCommand { get; set; }
    
        /// <summary>
        /// Gets or sets the command to navigate to the rework surveys page
        /// </summary>
        /// <value>
        /// The open surveys command
        /// </value>
        public ICommand OpenReworkSurveysCommand { get; set; }
    
        /// <summary>
        /// Gets or sets the command to navigate to the draft surveys page
        /// </summary>
        /// <value>
        /// The open surveys command
        /// </value>
        public ICommand OpenDraftSurveysCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to navigate to the back check survey page
        /// </summary>
        /// <value>
        /// The open surveys command
        /// </value>
        public ICommand OpenBackCheckSurveyCommand { get; set; }
    
        /// <summary>
        /// Gets or sets the command to navigate to the submitted surveys page
        /// </summary>
        /// <value>
        /// The open surveys command
        /// </value>
        public ICommand OpenSubmittedSurveysCommand { get; set; }
    
        /// <summary>
        /// Gets or sets the command to navigate to the map overview page
        /// </summary>
        /// <value>
        /// The open map overview command
        /// </value>
        public ICommand OpenOverviewMapCommand { get; set; }
    
        /// <summary>
        /// Gets or sets the command to navigate to the accomplishments page
        /// </summary>
        /// <value>
        /// The open accomplishments command
        /// </value>
        public ICommand OpenAccomplishmentsCommand { get; set; }
    
        /// <summary>
        /// Gets or sets the command to navigate to the prefilled survey page
        /// </summary>
        /// <value>
        /// The open surveys command
        /// </value>
        public ICommand OpenPrefilledSurveyCommand { get; set; }

        /// <summary>
        /// Gets or sets the synchronize command.
        /// </summary>
        /// <value>
        /// The synchronize command.
        /// </value>
        public ICommand SyncCommand { get; set; }

        /// <summary>
        /// Gets or sets the update counter command
        /// </summary>
        /// <value>
        /// The update counter command
        /// </value>
        public ICommand RefreshCountersCommand { get; set; }

        /// <summary>
        /// Gets if there are Prospects in the db.
        /// </summary>
        /// <value>
        /// True if there are prospects in the db, otherwise false.
        /// </value>
        public bool HasProspects
        {
            get
            {
                // The query runs on a thread-pool thread, and the getter blocks until it finishes.
                // Every read of this property runs a new query.
                Task<bool> task = Task.Run(async () => await this.ProspectService.HasAnyProspects());
                return task.Result;
            }
        }
    
        /// <summary>
        /// Gets or sets the draft survey counter.
        /// </summary>
        /// <value>
        /// The draft survey counter.
        /// </value>
        public int DraftSurveyCounter
        {
            get
            {
                return _draftSurveyCounter;
            }
            set
            {
                _draftSurveyCounter = value;
                // The string must exactly match the property name, or bindings on the page will
                // not refresh.
                NotifyPropertyChanged($"DraftSurveyCounter");
            }
        }
    
        /// <summary>
        /// Gets or sets the rework survey counter.
        /// </summary>
        /// <value>
        /// The rework survey counter
        /// </value>
        public int ReworkSurveyCounter
        {
            get
            {
                return _reworkSurveyCounter;
            }
            set
            {
                _reworkSurveyCounter = value;
                // The string must exactly match the property name, or bindings on the page will
                // not refresh.
                NotifyPropertyChanged($"ReworkSurveyCounter");
            }
        }
    
        /// <summary>
        /// Gets or sets the submitted survey counter.
        /// </summary>
        /// <value>
        /// The submitted survey counter.
        /// </value>
        public int SubmittedSurveyCounter
        {
            get
            {
                return _submittedSurveyCounter;
            }
            set
            {
                _submittedSurveyCounter = value;
                // The string must exactly match the property name, or bindings on the page will
                // not refresh.
                NotifyPropertyChanged($"SubmittedSurveyCounter");
            }
        }
    
        /// <summary>
        /// Gets or sets the number of surveys to synchronize
        /// </summary>
        /// <value>
        /// The number of surveys which are not synchronized yet
        /// </value>
        public int NumberOfSurveysToSync
        {
            get => _numberOfSurveysToSync;
            set
            {
                _numberOfSurveysToSync = value;
                // The string must exactly match the property name, or bindings on the page will
                // not refresh.
                NotifyPropertyChanged($"NumberOfSurveysToSync");
            }
        }
    
        /// <summary>
        /// Gets or sets the number of pictures to synchronize
        /// </summary>
        /// <value>
        /// The number of pictures which are not synchronized yet
        /// </value>
        public int NumberOfPicturesToSync
        {
            get => _numberOfPicturesToSync;
            set
            {
                _numberOfPicturesToSync = value;
                // The string must exactly match the property name, or bindings on the page will
                // not refresh.
                NotifyPropertyChanged($"NumberOfPicturesToSync");
            }
        }
    
        /// <summary>
        /// Gets or sets, whether the current user is a backchecker or not
        /// </summary>
        /// <value>
        /// The status, whether the current user is a backchecker or not
        /// </value>
        public bool IsBackChecker
        {
            get => _isBackChecker;
            set
            {
                _isBackChecker = value;
                // The string must exactly match the property name so that role-dependent elements
                // update.
                NotifyPropertyChanged($"IsBackChecker");
            }
        }
    
        /// <summary>
        /// Loads the list of main menu items asynchronously.
        /// </summary>
        /// <returns>A task for the loading process.</returns>
        public async override Task<List<MainMenuItem>> LoadMenuItems()
        {
            // A new MenuItems is built on every call, so the returned list never shares item
            // instances with earlier calls.
            MenuItems menuItems = new MenuItems(Application.Current);
            IUser user = await _currentUserService.GetCurrentLoggedInUser();
    
            // Synchronize is always the only entry, whatever the role. The role check below only
            // updates IsBackChecker.
            List<MainMenuItem> menu = new List<MainMenuItem>
                                          {
                                              menuItems.Synchronize
                                          };
    
            // With no logged-in user, the list is returned without touching IsBackChecker, so it
            // keeps its last value.
            if (user == null)
            {
                return menu;
            }
    
            // TradeCensusRole is stored as an int, so the enum is cast for comparison.
            if (user.TradeCensusRole == (int)UserCustomRoles.Backchecker)
            {
                IsBackChecker = true;
            }
            else
            {
                IsBackChecker = false;
            }
    
            return menu;
        }
    
        /// <summary>
        /// Loads all necessary data when the current view becomes visible.
        /// </summary>
        protected async override void Load()
        {
            base.Load();
            // The synchronization context is initialized before the initial-sync check, which may
            // depend on it.
            await _synchronizationContext.InitializeAsync();
            await this.CheckInitialSyncHasAllData();
            // IsInitialized becomes true only after both awaits complete. If either throws, the
            // flag stays false.
            IsInitialized = true;
    
            // This is a pending resume request stored on App. If present, the survey is reopened
            // at the saved question right after the page loads.
            if (!string.IsNullOrEmpty(App.ResumeSurveyId))
            {
                ISurveyService ss = App.Container.Get<ISurveyService>();
                // Guid.Parse throws a FormatException if the stored id is not a valid GUID.
                // Navigation and the reset below would then not happen.
                Survey s = await ss.GetSurveyById(Guid.Parse(App.ResumeSurveyId));
                var resumeContainer = new ResumeSurveyContainer
                {
                    Survey = s,
                    QuestionId = App.ResumeQuestionId
                };
                // The container passes both the survey and the question id, so SurveyPage can
                // continue where the user left off.
                Navigate(typeof(SurveyPage), resumeContainer);
                // Both values are cleared after navigating so a later Load of this page does not
                // reopen the same survey.
                App.ResumeSurveyId = null;
                App.ResumeQuestionId = null;
            }
        }
    
        /// <summary>
        /// Updates the counters.
        /// </summary>
        private async Task UpdateCounters()
        {
            // The role read here decides which draft counter the page shows; with no user signed
            // in, the drafts are counted by survey status.
            IUser user = await _currentUserService.GetCurrentLoggedInUser();
            // The rework counter counts surveys with status Rejected, for every role.
            this.ReworkSurveyCounter = await _surveyService.GetSurveyCountByStatus(StatusCode.Rejected);
            if (user?.TradeCensusRole == (int)UserCustomRoles.Backchecker)
            {
                // Only back-checker users reach this branch. Each pending survey that already has
                // answers from the back-checker is moved to Draft and saved locally, so the draft
                // count below includes surveys whose back-check has started.
                IEnumerable<Survey> surveys = await _surveyService.GetSurveysByBackCheckStatus(BackCheckStatusCode.Pending);
                foreach (Survey survey in surveys)
                {
                    var questions = await _surveyService.GetSurveyQuestionAnswersByBackCheckerAsync(survey.Id);
                    // A survey with no back-checker answers stays Pending and is not counted as a
                    // draft.
                    if (questions.Count != 0)
                    {
                        survey.BackCheckStatus = BackCheckStatusCode.Draft;
                        // The survey is written only to the local store here. Sending it to the
                        // server is left to the synchronization process.
                        await _synchronizationContext.CreateOrUpdateLocalAsync(survey);
                    }
                }
                // This must run after the loop above. Counting first would miss the surveys just
                // moved to Draft.
                this.DraftSurveyCounter = await _surveyService.GetSurveyCountByBackCheckStatus(BackCheckStatusCode.Draft);
            }
            else
            {
                // Other users see their own draft surveys counted by survey status, not by
                // back-check status.
                this.DraftSurveyCounter = await _surveyService.GetSurveyCountByStatus(StatusCode.Draft);
            }
            this.SubmittedSurveyCounter = await _surveyService.GetSurveyCountByStatus(StatusCode.Submitted);
        }
    
        /// <summary>
        /// Update the sync counters.
        /// </summary>
        private async Task UpdateSyncCounters()
        {
            // Both platforms are resolved from the container on every refresh, not held in fields
            // like the other services.
            try
            {
                ISynchronizationPlatform platform = App.Container.Get<ISynchronizationPlatform>();
                // Each row in Operation is one queued change. Only rows whose ContentType equals
                // the full type name of Survey are counted, because interpolating typeof(Survey)
                // inserts that name. Queued changes of other types are left out.
                NumberOfSurveysToSync = await platform.DatabaseConnection.ExecuteScalarAsync<int>($"SELECT COUNT(Id) FROM Operation WHERE ContentType = '{typeof(Survey)}'");
    
                IDocumentPlatform documentPlatform = App.Container.Get<IDocumentPlatform>();
                // Every row in File counts as one picture still waiting to sync. No filter is
                // applied.
                NumberOfPicturesToSync = await documentPlatform.DatabaseConnection.ExecuteScalarAsync<int>("SELECT count(Id) FROM File");
            }
            catch (Exception)
            {
                //ignore
            }
        }
    
        /// <summary>
        /// Updates the counters.
        /// </summary>
        private async void RefreshCounters()
        {
            // These steps run in order so the message below is sent only after all five counters
            // hold their new values. Listeners that rebuild the menu then read current numbers.
            await this.UpdateCounters();
            await this.UpdateSyncCounters();
    
            // The message has no payload. Subscribers learn only that the menu should be rebuilt.
            MessagingCenter.Send<object>(this, Constants.MenuItemChangeEventNaming);
        }
    
        /// <summary>
        /// Called when a synchronization is requested.
        /// </summary>
        private void SynchronizationRequested()
        {
            // Synchronization is opened with NavigateAsMaster, unlike the other pages, which use
            // Navigate.
            this.NavigateAsMaster(typeof(SynchronizationPage));
        }
    
        /// <summary>
        /// Navigates to create survey page.
        /// </summary>
        private void NavigateToCreateSurveyPage()
        {
            this.Navigate(typeof(SurveyInitPage));
        }
    
        /// <summary>
        /// Navigates to rework surveys page.
        /// </summary>
        private void NavigateToReworkSurveysPage()
        {
            this.Navigate(typeof(ReworkSurveyPage));
        }
    
        /// <summary>
        /// Navigates to draft surveys page.
        /// </summary>
        private void NavigateToDraftSurveysPage()
        {
            this.Navigate(typeof(DraftSurveyPage));
        }

        /// <summary>
        /// Navigates to submitted surveys page.
        /// </summary>
        private void NavigateToSubmittedSurveysPage()
        {
            // No page is opened. An alert is built from the page-not-implemented resource, with
            // the page name in the first slot and the generic message in the second.
            this.UserDialogService.Alert(string.Format(Resources.Resources.ErrorMessagePageNotImplemented, "Submitted surveys", Resources.Resources.ErrorMessageNotImplemented));
        }
    
        /// <summary>
        /// Navigates to map overview page.
        /// </summary>
        private void NavigateToMapOverviewPage()
        {
            // No page is opened. An alert is built from the page-not-implemented resource, with
            // the page name in the first slot and the generic message in the second.
            this.UserDialogService.Alert(string.Format(Resources.Resources.ErrorMessagePageNotImplemented, "Map overview", Resources.Resources.ErrorMessageNotImplemented));
        }
    
        /// <summary>
        /// Navigates to accomplishments page.
        /// </summary>
        private void NavigateToAccomplishmentsPage()
        {
            this.Navigate(typeof(AccomplishmentsPage));
        }
    
        /// <summary>
        /// Navigates to prefilled survey page.
        /// </summary>
        private void NavigateToPrefilledSurveyPage()
        {
            this.Navigate(typeof(PrefilledSurveyPage));
        }

        /// <summary>
        /// Navigates to back check page.
        /// </summary>
        private void NavigateToBackCheckSurveyPage()
        {
            // The back-check page opens the same way for every user. The role is not checked here.
            this.Navigate(typeof(BackCheckSurveyPage));
        }
    }
}
