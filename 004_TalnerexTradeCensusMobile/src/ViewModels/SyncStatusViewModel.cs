/*
 * Runs the app's synchronization with the back end and exposes its progress to the view through
 * properties that raise change notifications. The constructor reads the last sync time from
 * configuration and subscribes to logger, forced-sync and upgrade events, and each logged message
 * becomes the SyncStatus text. Load calls InitializeSync and then StartSync. StartSync registers
 * jobs, tables and types, then runs a full pass, uploads documents, sends the sync log, processes
 * pictures, runs an upload-only pass and recalculates accomplishments. StartSync routes any
 * failure to ProcessSynchronizationExceptions, which alerts the user and sets HasException, and
 * Load reads that flag before it replaces the main page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Talnerex.SEM.Platform;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.Exceptions;
using Talnerex.SEM.Synchronization.Users;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Interfaces;
using Talnerex.TradeCensus.Mobile.Resources;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Xamarin.Forms;
using IDialogService = Talnerex.TradeCensus.Mobile.Services.Interfaces.IDialogService;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    public sealed class SyncStatusViewModel : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// Configuration key read by StartSync. Only whether the key exists matters, not its stored
        /// value.
        /// </summary>
        private const string InitialSyncCompleted =   "InitalSyncCompleted";

        #endregion

        #region Fields

        private readonly ISynchronizationContext _synchronizationContext;
        private readonly IDocumentContext _documentContext;
        private readonly IConfigurationService _configurationService;
        private readonly ICurrentUserService _currentUserService;
        private readonly ISurveyService _surveyService;
        private readonly IAccomplishmentService _accomplishmentService;
        private bool _isOnline;
        private bool _syncing;
        private bool _hasErrors;
        private bool _hasException;
        private int _syncProcentStatus;
        private ICommand _startSyncCommand;
        private ICommand _showErrorsCommand;
        private string _networkStatus = string.Empty;
        private string _syncStatus = string.Empty;
        /// <summary>
        /// MinValue means no synchronization is on record. The constructor replaces it with the
        /// stored time when one exists.
        /// </summary>
        private DateTime _lastUpdate = DateTime.MinValue;
        #endregion

        #region Constructor

        public SyncStatusViewModel(
            INavigation navigation,
            ISynchronizationContext synchronizationContext,
            IDocumentContext documentContext,
            IAnalyticsService analyticsService,
            IDialogService dialogService,
            ICurrentUserService currentUserService,
            ISurveyService surveyService,
            IProspectService prospectService,
            IAccomplishmentService accomplishmentService)
            : base(
                navigation,
                analyticsService,
                synchronizationContext,
                dialogService,
                documentContext,
                prospectService,
                currentUserService,
                surveyService)
        {
            _synchronizationContext = synchronizationContext;
            _documentContext = documentContext;
            AnalyticsService = analyticsService;
            // Requires the synchronization platform to implement IPlatform. Otherwise the `as`
            // cast yields null and the member access throws.
            _configurationService = (synchronizationContext.Platform as IPlatform).ConfigurationService;
            _currentUserService = currentUserService;
            _surveyService = surveyService;
            _accomplishmentService = accomplishmentService;

            // The stored value must be a string that DateTime.Parse accepts under the invariant
            // culture, or construction throws.
            LastUpdate = _configurationService.HasConfiguration("LastSynchronized") ? DateTime.Parse(_configurationService.GetConfiguration("LastSynchronized") as string, CultureInfo.InvariantCulture) : DateTime.MinValue;
            (_synchronizationContext.Platform as IPlatform).Logger.InformationLogged += LoggerOnInformationLogged;
            _synchronizationContext.ForcedSynced += ForcedSynchronization;
            _synchronizationContext.ApplicationUpgrade += ApplicationUpgrade;
        }

        /// <summary>
        /// Detaches the forced-sync and upgrade handlers from the synchronization context when the
        /// object is finalized.
        /// </summary>
        ~SyncStatusViewModel()
        {
            if (_synchronizationContext != null)
            {
                _synchronizationContext.ForcedSynced -= ForcedSynchronization;
                _synchronizationContext.ApplicationUpgrade -= ApplicationUpgrade;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised at the start of every StartSync call, after the status fields are reset.
        /// </summary>
        public event EventHandler SynchronizationInitiated;
        /// <summary>
        /// Raised only when StartSync gets through its whole try block. A failed run returns before
        /// this event.
        /// </summary>
        public event EventHandler SynchronizationCompleted;

        #endregion

        #region Properties

        /// <summary>
        /// Indication if the device is online and synchronization is possible.
        /// </summary>
        public bool IsOnline
        {
            get { return _isOnline; }

            set
            {
                _isOnline = value;
                NotifyPropertyChanged("IsOnline");
            }
        }

        /// <summary>
        /// Network status message.
        /// </summary>
        public string NetworkStatus
        {
            get { return _networkStatus; }

            set
            {
                _networkStatus = value;
                NotifyPropertyChanged("NetworkStatus");
            }
        }

        /// <summary>
        /// The current phase during synchronization
        /// </summary>
        public string SyncStatus
        {
            get { return _syncStatus; }

            set
            {
                _syncStatus = value;
                NotifyPropertyChanged("SyncStatus");
            }
        }


        /// <summary>
        /// The current phase during synchronization in procent
        /// </summary>
        public int SyncProcentStatus
        {
            get { return _syncProcentStatus; }

            set
            {
                _syncProcentStatus = value;
                NotifyPropertyChanged("SyncProcentStatus");
            }
        }

        /// <summary>
        /// If there were synchronization errors the value is true.
        /// </summary>
        public bool HasErrors
        {
            get { return _hasErrors; }

            set 
            { 
                // Notifies only when the value actually changes, unlike most setters here, which
                // notify on every assignment.
                if (_hasErrors != value) 
                { 
                    _hasErrors = value; 
                    NotifyPropertyChanged("HasErrors"); 
                } 
            }
        }

        public bool HasException
        {
            get { return _hasException; }

            set
            {
                _hasException = value;
                NotifyPropertyChanged("HasException");
            }
        }

        /// <summary>
        /// Will be true if synchronizing.
        /// </summary>
        public bool Syncing
        {
            get { return _syncing; }

            set
            {
                if (_syncing != value)
                {
                    _syncing = value;
                    NotifyPropertyChanged("Syncing");
                }
            }
        }

        /// <summary>
        /// Last synchronization time.
        /// </summary>
        public DateTime LastUpdate
        {
            get { return _lastUpdate; }

            set
            {
                _lastUpdate = value;
                NotifyPropertyChanged("LastUpdate");
            }
        }

        /// <summary>
        /// Built lazily on first access and cached, so every binding shares one command instance.
        /// </summary>
        public ICommand StartSyncCommand => _startSyncCommand ?? (_startSyncCommand = new Command(async () => await StartSync()));

        public ICommand ShowErrorsCommand => _showErrorsCommand ?? (_showErrorsCommand = new Command(ShowErrors));

        #endregion

        /// <summary>
        /// Returns a list holding only the Synchronize menu entry. The method has no await, so it
        /// completes synchronously.
        /// </summary>
        public async override Task<List<MainMenuItem>> LoadMenuItems()
        {
            var menuItems = new MenuItems(Xamarin.Forms.Application.Current);
            return new List<MainMenuItem>
            {
                menuItems.Synchronize
            };
        }

        #region Methods

        /// <summary>
        /// Initializes the synchronization and document contexts, makes the app's tables and checks
        /// for synchronization errors. The tables are made here because a sync that stops before
        /// its registration (a user without a territory) still ends on the home page, which reads them.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        [SuppressMessage("ReSharper", "UnusedVariable")]
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public async Task InitializeSync()
        {
            // Both contexts are initialized before tables are registered, and sync errors are read
            // last. HasErrors becomes true when any stored error exists.
            await _synchronizationContext.InitializeAsync();
            await _documentContext.InitializeAsync();
            await _synchronizationContext.RegisterTables();
            HasErrors = (await _synchronizationContext.GetSyncErrorsAsync()).Any();
        }

        /// <summary>
        /// This is the core method to execute the synchronization.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        [SuppressMessage("ReSharper", "UnusedVariable")]
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public async Task StartSync()
        {
            // Status text, errors and the Syncing flag are reset before SynchronizationInitiated
            // is raised, so listeners see the fresh state.
            SyncStatus = string.Empty;
            Syncing = true;
            HasErrors = false;
            SynchronizationInitiated?.Invoke(this, EventArgs.Empty);

            // Read before any work starts. On a first run the key is absent, so the recalculation
            // before the first pass is skipped.
            var initialSyncCompleted = _configurationService.HasConfiguration(InitialSyncCompleted);

            var syncSuccessfull = true;
            try
            {
                // Any exception thrown by this check or by the user lookup below ends the run
                // through the outer catch.
                await _currentUserService.HasCurrentUserTCTerritoryAssignedAsync();
                var loggedInUser = await _currentUserService.GetCurrentLoggedInUser();
                // The enumerator id is passed to both sync passes and is appended to the sync log
                // title.
                var enumeratorId = loggedInUser.EnumeratorId;

                // Jobs, tables and types must be registered before the first synchronization pass.
                await RegisterSynchronizationDetails();

                if (initialSyncCompleted)
                {
                    await _accomplishmentService.RecalculateAccomplishmentsForUserAsync();
                }

                // The first pass runs with operationOnlySync false. The second pass, after
                // pictures are processed, runs with true (upload only).
                await _synchronizationContext.SynchronizeAsync(silentDuplicateExceptionHandling: true, enumeratorId: enumeratorId, operationOnlySync: false);

                // Document upload and log sending are each wrapped in their own try. A failure
                // there is only tracked and does not stop picture processing or the second pass.
                try
                {
                    await _documentContext.SynchronizeAsync(saveSuccesfullUploads: true);
                }
                catch (Exception e)
                {
                    TrackException(e);
                }

                try
                {
                    var currentUser = await _currentUserService.GetCurrentLoggedInUserName();
                    // The title is Constants.DocumentLogTitle formatted with the user name,
                    // followed by the enumerator id in parentheses.
                    await _synchronizationContext.SendSyncLogAsync($"{string.Format(Constants.DocumentLogTitle, currentUser)} ({enumeratorId})");
                }
                catch (Exception e)
                {
                    TrackException(e);
                }

                // Sits between the two passes. An exception here skips the upload-only pass and
                // the final recalculation.
                await _surveyService.ProcessUploadedPictures();

                await _synchronizationContext.SynchronizeAsync(silentDuplicateExceptionHandling: true, enumeratorId: enumeratorId, operationOnlySync: true);

                // Runs after every successful run, in addition to the earlier recalculation that
                // happens only when the initial-sync key exists.
                await _accomplishmentService.RecalculateAccomplishmentsForUserAsync();

            }
            catch (Exception exception)
            {
                // On any failure the exception is tracked and the user is alerted, Syncing is
                // cleared and the method returns. SynchronizationCompleted is not raised, and
                // HasErrors keeps the false value set at the start.
                syncSuccessfull = false;
                TrackException(exception);
                ProcessSynchronizationExceptions(exception);
                Syncing = false;
                return;
            }

            // This line runs only after the try block completed, so syncSuccessfull is still true
            // and HasErrors is set false.
            HasErrors = !syncSuccessfull;

            SynchronizationCompleted?.Invoke(this, EventArgs.Empty);
            Syncing = false;
        }

        /// <summary>
        /// async void, so callers cannot await it. StartSync handles its own exceptions, so a
        /// failed sync still reaches the page switch, but an exception from InitializeSync stops
        /// Load before that point.
        /// </summary>
        protected override async void Load()
        {
            HasException = false;

            base.Load();

            await InitializeSync();

            await StartSync();

            // Replaces the HasErrors value left by StartSync with the result of a fresh read of
            // the stored sync errors.
            var errors = await _synchronizationContext.GetSyncErrorsAsync();
            HasErrors = errors.Any();

            // Set after every sync that Load runs, including a failed one.
            _configurationService.SetConfiguration(Constants.InitalSyncCompleted, Constants.True);

            await CheckInitialSyncHasAllData();

            // The success alert appears only when initial required data is present, no sync errors
            // are stored and no exception was handled.
            if (!HasNoInitialRequiredData && !HasErrors && !HasException)
            {
                UserDialogService.Alert(Resources.Resources.SuccessfulSyncMessage);
            }

            Application.Current.MainPage = new Views.MasterDetailView();
        }

        /// <summary>
        /// Network and HTTP failures show a warning. CRM-unexpected and synchronization exceptions
        /// each show a fixed error message, and any other exception shows its own message.
        /// HasException always ends true, which stops Load from showing the success alert.
        /// </summary>
        private void ProcessSynchronizationExceptions(Exception ex)
        {
            if (ex is NetworkException || ex is HttpRequestException)
            {
                UserDialogService.Alert(Resources.Resources.EnvironmentSelectionViewNoInternetTitle, "Warning");
            }
            else if (ex is CrmUnexpectedException)
            {
                UserDialogService.Alert(Resources.Resources.SyncCrmUnhandled, "Error");
            }
            else if (ex is SynchronizationException)
            {
                UserDialogService.Alert(Resources.Resources.SyncFailed, "Error");
            }
            else
            {
                UserDialogService.Alert(ex.Message, "Info");
            }

            HasException = true;
        }

        private void ShowErrors()
        {
        }

        #endregion

        #region Sync context event subscribers

        /// <summary>
        /// Re-registers jobs, tables and types when the context reports a forced sync. Being async
        /// void, any exception it throws is not returned to the event raiser.
        /// </summary>
        private async void ForcedSynchronization(object sender, EventArgs e)
        {
            await RegisterSynchronizationDetails();
        }

        #endregion

        private void LoggerOnInformationLogged(object sender, LoggingEventArgs loggingEventArgs)
        {
            SyncStatus = loggingEventArgs.Message;
        }

        /// <summary>
        /// Tolerates a null event argument through the null-conditional reads. Upgrade tracking,
        /// the platform export and re-registration run in that order, and any failure is only
        /// reported to analytics.
        /// </summary>
        private async void ApplicationUpgrade(object sender, SEM.Synchronization.EventArgs.ApplicationUpgradeEventArgs e)
        {
            try
            {
                TrackApplicationUpgradeDetails(e?.OldVersion, e?.NewVersion);

                await _synchronizationContext.Platform.ExportAsync(true);

                await RegisterSynchronizationDetails();
            }
            catch (Exception ex)
            {
                AnalyticsService.TrackException(ex);
            }
        }

        /// <summary>
        /// Registers jobs for the current user, then tables, then types. StartSync and both event
        /// handlers call it.
        /// </summary>
        private async Task RegisterSynchronizationDetails()
        {
            await _synchronizationContext.RegisterJobs(_currentUserService);
            await _synchronizationContext.RegisterTables();
            await _synchronizationContext.RegisterTypes();
        }


        /// <summary>
        /// Throws a general Exception carrying the localized message when the current user has no
        /// trade census territory.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValueAttribute.Local")]
        private async Task ValidateUserHasTerritory()
        {
            var territory = await _currentUserService.GetCurrentUserTradeCensusTerritoryAsync();

            if (territory == null)
            {
                throw new Exception(Resources.Resources.UserTCTerritoryNotAssigned);
            }
        }

        /// <summary>
        /// Only non-null versions are added, so the event carries zero to two pairs. A failure
        /// while tracking is reported as an exception rather than thrown.
        /// </summary>
        private void TrackApplicationUpgradeDetails(string oldVersion, string newVersion)
        {
            try
            {
                var keyValuePairs = new Dictionary<string, string>();
                if (oldVersion != null)
                {
                    keyValuePairs.Add("OldVersion", oldVersion);
                }
                if (newVersion != null)
                {
                    keyValuePairs.Add("NewVersion", newVersion);
                }

                AnalyticsService.TrackEvent("Application upgrade", keyValuePairs.ToArray());
            }
            catch (Exception e)
            {
                AnalyticsService.TrackException(e);
            }
        }
       
      
    }
}
