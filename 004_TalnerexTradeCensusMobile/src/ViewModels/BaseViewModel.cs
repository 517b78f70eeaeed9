using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Managers;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Models.Interfaces;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.Views;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification, navigation from the page that owns it, the
    /// side-menu items of its page, the initial-data check and the database export.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private readonly ISynchronizationContext _context;
        private readonly ICurrentUserService _userService;
        private readonly ISurveyService _surveys;
        private bool _loading;
        private bool _isInitialized;
        private bool _hasNoInitialRequiredData;

        protected BaseViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext,
            IDialogService dialogService, IDocumentContext documentContext, IProspectService prospectService,
            ICurrentUserService currentUserService, ISurveyService surveyService)
        {
            Navigation = navigation;
            AnalyticsService = analyticsService;
            UserDialogService = dialogService;
            ProspectService = prospectService;
            _context = synchronizationContext;
            _userService = currentUserService;
            _surveys = surveyService;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The navigation of the page that owns this view model.
        /// </summary>
        protected INavigation Navigation { get; }

        public IAnalyticsService AnalyticsService { get; set; }

        protected IDialogService UserDialogService { get; }

        protected IProspectService ProspectService { get; }

        protected IProspectManager ProspectManager { get; } = new ProspectManager();

        protected IGeoManager GeoManager { get; } = new GeoManager();

        /// <summary>
        /// Shown by the side menu for the pages that set it.
        /// </summary>
        public bool ShowAdditionalMenuInfo { get; set; }

        public bool Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                NotifyPropertyChanged("Loading");
            }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
            set
            {
                _isInitialized = value;
                NotifyPropertyChanged("IsInitialized");
            }
        }

        /// <summary>
        /// True when the local store lacks the template or its questions, so no survey can start.
        /// </summary>
        public bool HasNoInitialRequiredData
        {
            get { return _hasNoInitialRequiredData; }
            set
            {
                _hasNoInitialRequiredData = value;
                NotifyPropertyChanged("HasNoInitialRequiredData");
            }
        }

        /// <summary>
        /// The items the side menu shows while this view model's page is on screen.
        /// </summary>
        public virtual async Task<List<MainMenuItem>> LoadMenuItems()
        {
            MenuItems menuItems = new MenuItems(Application.Current);
            List<MainMenuItem> menu = new List<MainMenuItem>
            {
                menuItems.Home, menuItems.CreateSurvey, menuItems.DraftSurveyOverview, menuItems.ReworkSurveyOverview,
                menuItems.PrefilledSurveyOverview, menuItems.Accomplishments
            };
            IUser user = await _userService.GetCurrentLoggedInUser();
            if (user?.TradeCensusRole == (int)TradeCensusRole.BackChecker)
            {
                menu.Add(menuItems.BackCheckSurveyOverview);
            }
            return menu;
        }

        /// <summary>
        /// The items at the bottom of the side menu: Logout, which opens LogoutPage in place of the
        /// whole application page.
        /// </summary>
        public List<MainMenuItem> LoadBottomMenuItems()
        {
            return new List<MainMenuItem>
            {
                new MainMenuItem
                {
                    Text = Resources.Resources.SliderMenuLogout,
                    Icon = ImagePathHelper.GetImagePath(Constants.LogoutMenuIconName),
                    Command = new Command(() => Application.Current.MainPage = new NavigationPage(new LogoutPage()))
                }
            };
        }

        /// <summary>
        /// Runs when the page appears.
        /// </summary>
        protected virtual void Load()
        {
            AnalyticsService.TrackPageView(GetType().Name);
        }

        /// <summary>
        /// Lets the page run Load when it appears.
        /// </summary>
        internal void LoadView()
        {
            Load();
        }

        /// <summary>
        /// Receives the parameter the page was opened with.
        /// </summary>
        internal virtual void Initialize(object parameter)
        {
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void TrackException(Exception exception)
        {
            AnalyticsService.TrackException(exception);
        }

        protected async Task CheckInitialSyncHasAllData()
        {
            HasNoInitialRequiredData = !await _surveys.HasSurveyDataToInitiate();
        }

        /// <summary>
        /// Copies the database and the stored files to the device's Downloads folder; the platform
        /// shows where.
        /// </summary>
        protected async Task ExportDatabase()
        {
            await _context.Platform.ExportAsync();
        }

        /// <summary>
        /// Pushes a new page of the given type; a parameter is handed to the page's constructor.
        /// </summary>
        protected async void Navigate(Type pageType, object parameter = null, bool animated = true)
        {
            Page page = parameter == null ? (Page)Activator.CreateInstance(pageType) : (Page)Activator.CreateInstance(pageType, parameter);
            await Navigation.PushAsync(page, animated);
        }

        /// <summary>
        /// Opens a page of the given type as the new root of the menu's detail pages.
        /// </summary>
        protected void NavigateAsMaster(Type pageType)
        {
            MasterDetailView.ShowAsDetail((Page)Activator.CreateInstance(pageType));
        }
    }
}
