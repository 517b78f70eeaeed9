/*
 * Backs the side menu by exposing the user name, organization, last-sync text and two observable
 * menu-item lists for the UI to bind to. The menu items are not built here: when a message under
 * Constants.MenuItemChangeEventNaming arrives, the sending view model supplies the top and bottom
 * items and whether the extra info shows. Load fills the header texts from the current-user
 * service and from configuration read through the synchronization context's platform. Export hands
 * off to the base class's database export only after repeated taps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.SEM.Synchronization;
using System.Threading.Tasks;
using Talnerex.SEM.SharePoint;
using Talnerex.TradeCensus.Mobile.Resources;
using System.Globalization;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Number of Export calls needed before one export runs; the running count is kept in
        /// _tapCount.
        /// </summary>
        private const Int32 TapsRequiredExport = 4;
        private readonly ISynchronizationContext _synchronizationContext;
        private readonly ICurrentUserService _currentUserService;
        private String _username;
        private String _lastSync;
        private String _organizationName;
        private Boolean _showAdditionalMenuInfo;
        private Int32 _tapCount;
        private Boolean _isTimerSet;
        private Boolean _wasExported;

        public Boolean AdditionalMenuInfoVisible
        {
            get
            {
                return _showAdditionalMenuInfo;
            }
            set
            {
                _showAdditionalMenuInfo = value;
                NotifyPropertyChanged("AdditionalMenuInfoVisible");
            }
        }

        public ObservableCollection<MainMenuItem> MenuItems { get; set; }
        public ObservableCollection<MainMenuItem> BottomMenuItems { get; set; }

        public String Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;

                NotifyPropertyChanged("Username");
            }
        }
        public String LastSynchronized
        {
            get
            {
                return _lastSync;
            }
            set
            {
                _lastSync = value;

                NotifyPropertyChanged("LastSynchronized");
            }
        }

        public String OrganizationName
        {
            get
            {
                return _organizationName;
            }
            set
            {
                _organizationName = value;

                NotifyPropertyChanged("OrganizationName");
            }
        }

        public ICommand RefreshMenuCommand { get; set; }
        public ICommand ExportCommand { get; set; }

        public MenuViewModel(INavigation navigation,
            IAnalyticsService analyticsService,
            ISynchronizationContext synchronizationContext,
            ICurrentUserService currentUserService,
            IDialogService dialogService,
            IDocumentContext documentContext,
            IProspectService prospectService,
            ISurveyService surveyService) : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            _synchronizationContext = synchronizationContext;
            _currentUserService = currentUserService;
            MenuItems = new ObservableCollection<MainMenuItem>();
            BottomMenuItems = new ObservableCollection<MainMenuItem>();
            ExportCommand = new Command(Export);

            // The lists are cleared and refilled rather than replaced, because MenuItems and
            // BottomMenuItems have plain setters that raise no change notification, so bindings
            // only see changes made to the existing collection instances.
            MessagingCenter.Subscribe<Object>(this, Constants.MenuItemChangeEventNaming, async (sender) =>
             {
                 BaseViewModel incomingViewModel = sender as BaseViewModel;

                 // The new items are awaited before Clear, so the old entries stay visible until
                 // the replacement list is ready.
                 List<MainMenuItem> requireditems = await incomingViewModel.LoadMenuItems();
                 MenuItems.Clear();

                 foreach (var item in requireditems)
                 {
                     MenuItems.Add(item);
                 }
                 List<MainMenuItem> bottomItems = incomingViewModel.LoadBottomMenuItems();
                 BottomMenuItems.Clear();

                 foreach (var item in bottomItems)
                 {
                     BottomMenuItems.Add(item);
                 }

                 // The sender's flag overrides the true that Load sets, so each screen decides
                 // whether the extra header info is shown.
                 AdditionalMenuInfoVisible = incomingViewModel.ShowAdditionalMenuInfo;
             });
        }

        /// <summary>
        /// Both lookups are started before anything is awaited, so they run concurrently, and the
        /// header info is shown before either finishes.
        /// </summary>
        protected async override void Load()
        {
            base.Load();
            Task userTask = LoadUserDetails();
            Task lastSyncTask = LoadLastSynchronizationDate();
            AdditionalMenuInfoVisible = true;
            await Task.WhenAll(userTask, lastSyncTask);
        }

        async private Task LoadUserDetails()
        {
            var userName = await _currentUserService.GetCurrentLoggedInUserName();

            // For example, a null or whitespace name gives an empty string; any other name is
            // formatted through the LoggedInAs resource.
            Username = !String.IsNullOrWhiteSpace(userName)
                ? String.Format(Resources.Resources.LoggedInAs, userName)
                : String.Empty;

            // Checking HasConfiguration first means OrganizationName keeps its previous value when
            // no organization is stored.
            if (_synchronizationContext.Platform.ConfigurationService.HasConfiguration("Organization"))
            {
                Object organizationName = _synchronizationContext.Platform.ConfigurationService.GetConfiguration("Organization");
                OrganizationName = organizationName.ToString();
            }
        }

        private async Task LoadLastSynchronizationDate()
        {
            try
            {
                Object lastSyncUtcDate = _synchronizationContext.Platform.ConfigurationService.GetConfiguration("LastSynchronized");
                // When no value is stored, LastSynchronized is left unchanged.
                if (lastSyncUtcDate != null)
                {
                    // With DateTimeStyles.None, a stored time with no zone designator parses with
                    // Unspecified kind, which ToLocalTime treats as UTC, so a UTC timestamp is
                    // shown in device time.
                    DateTime.TryParse(lastSyncUtcDate.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastSyncLocalDateTime);

                    LastSynchronized = String.Format(Resources.Resources.LastSyncedAt, lastSyncLocalDateTime.ToLocalTime());

                }
            }
            catch (Exception)
            {
                // Any exception while reading or formatting the value clears the label.
                LastSynchronized = String.Empty;
            }


        }

        /// <summary>
        /// Command takes a synchronous Action, so this async void wrapper awaits the export. Every
        /// tap on the title counts; the fourth exports and starts the count again.
        /// </summary>
        private async void Export()
        {
            if (++_tapCount < TapsRequiredExport)
                return;
            // The count is reset before the export is awaited, so taps made during a running
            // export begin a fresh count of four.
            _tapCount = 0;
            await ExportDatabase();
        }

    }
}
