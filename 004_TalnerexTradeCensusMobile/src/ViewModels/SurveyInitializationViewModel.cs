/*
 * Prepares a survey for a prospect, or reopens an existing one, before the survey page opens, and
 * records where it was taken when its template asks for a location. Initialize stores the
 * navigation parameter, either a Survey to reopen or a Prospect to start from. Load then reuses a
 * draft or rejected survey, or creates a new one, copies the prospect's name and coordinates into
 * it and prefills answers. Without coordinates it requests the device position with a 20 s
 * timeout, while a parallel timer offers to keep waiting or to place the point by tapping the map.
 * ContinueWithSurvey checks name and location, saves a new survey and navigates to SurveyPage.
 */
using Acr.UserDialogs;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Common.CommandPattern;
using Talnerex.TradeCensus.Mobile.Events;
using Talnerex.TradeCensus.Mobile.Managers;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Interfaces;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.Views;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Talnerex.SEM.SharePoint;
using CarouselView.FormsPlugin.Abstractions;
using Talnerex.TradeCensus.Mobile.Resources;
using Talnerex.TradeCensus.Mobile.Models.Enums;

namespace Talnerex.TradeCensus.Mobile.ViewModels {
    public class SurveyInitializationViewModel : BaseViewModel {
        #region Attributes

        private readonly ISurveyService _surveyService;
        private readonly IQuestionManager _questionManager;
        private Survey _surveyReference;
        private bool _loadingLocation;
        private bool _reopendSurvey;
        private bool _showMessageNoPermissionLocation;
        private bool _showMessageLocationUnavailable;
        private bool _showNoAccountNameMessage;
        private bool _isShowingUser;
        private Position _geoCurrentPosition;
        private readonly ICurrentUserService _currentUserService;
        private bool _isBackChecker;
        /// <summary>
        /// Serves as the position request timeout and as the delay before the long-wait prompt, and
        /// appears in that prompt in seconds.
        /// </summary>
        private readonly int _timeoutMilliseconds = 20000;

        #endregion Attributes

        public SurveyInitializationViewModel(INavigation navigation, IAnalyticsService analyticsService,
            ISynchronizationContext synchronizationContext, IDialogService dialogService, ISurveyService surveyService, IGeolocator geoLocator, IDocumentContext documentContext,IProspectService prospectService, IQuestionManager questionManager , ICurrentUserService currentUserService) : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService,surveyService) {
            _surveyService = surveyService;
            this._questionManager = questionManager; 
            _currentUserService = currentUserService;
            TapCommand = new Command<MapTapEventArgs>(TappedHandler);
            ContinueCommand = new Command(ContinueWithSurvey);
            Geolocator = geoLocator;
            // Errors the geolocator reports through this event set the same message flags that
            // StartLocationSearch sets when a request fails.
            Geolocator.PositionError += Geolocator_PositionError;
            // Runs without being awaited, so IsBackChecker may still be false while the page first
            // binds.
            IsUserBackChecker();
        }



        #region Commands

        public ICommand ContinueCommand { get; set; }
        public ICommand TapCommand { get; set; }

        public ICommand IsUserBackCheckerCommand { get; set; }
        #endregion Bindable Commands
        #region Bindable Properties

        public IGeolocator Geolocator { get; set; }
        public Position GeoCurrentPosition {
            get { return _geoCurrentPosition; }
            set {
                _geoCurrentPosition = value;
                NotifyPropertyChanged("GeoCurrentPosition");
            }
        }
        public bool FullyAnswered {
            get {
                // Reading this also sets ShowNoAccountNameMessage, so every check refreshes the
                // no-name hint.
                if (string.IsNullOrWhiteSpace(SurveyReference.Name)) {
                    ShowNoAccountNameMessage = true;
                    return false;
                }
                ShowNoAccountNameMessage = false;
                // Any one of the four coordinate values is enough, so a map tap alone passes;
                // templates that need no location skip this check.
                if (RequiresGeoLocation && !SurveyReference.GeoLatitude.HasValue && !SurveyReference.GeoLongitude.HasValue && !SurveyReference.LatitudeOverride.HasValue && !SurveyReference.LongitudeOverride.HasValue) {
                    return false;
                }
                // Past the name and location checks, reopened and new surveys both count as
                // complete.
                if (ReopendSurvey) {
                    return true;
                }
                
                return true;
            }
        }

        public bool MapEnabled {
            // The map accepts taps only for a new survey and not while a position search is
            // running.
            get { return !ReopendSurvey && !LoadingLocation; }
        }

        public bool IsShowingUser {
            get { return _isShowingUser; }
            set {
                _isShowingUser = value;
                NotifyPropertyChanged("IsShowingUser");
            }
        }

        public bool ShowLocationFoundMessage {
            // Shown for new surveys that need a location while neither the permission hint nor the
            // unavailable hint is raised; ShowLocationFoundLockedMessage is the same check for
            // reopened surveys.
            get { return !ShowMessageNoPermissionLocation && !ShowMessageLocationUnavailable && RequiresGeoLocation && !ReopendSurvey; }
        }


      

        public bool ShowNoAccountNameMessage {
            get { return _showNoAccountNameMessage; }
            set {
                _showNoAccountNameMessage = value;
                NotifyPropertyChanged("ShowNoAccountNameMessage");
            }
        }

        public bool ShowLocationFoundLockedMessage {
            get { return !ShowMessageNoPermissionLocation && !ShowMessageLocationUnavailable && RequiresGeoLocation && ReopendSurvey; }
        }

        public bool LoadingLocation {
            get { return _loadingLocation; }
            set {
                _loadingLocation = value;
                NotifyPropertyChanged("LoadingLocation");
                NotifyPropertyChanged("MapEnabled");
            }
        }

        public bool ReopendSurvey {
            get { return _reopendSurvey; }
            set {
                _reopendSurvey = value;
                NotifyPropertyChanged("ReopendSurvey");
                NotifyPropertyChanged("MapEnabled");
            }
        }

        public bool ShowMessageNoPermissionLocation {
            get { return _showMessageNoPermissionLocation; }
            set {
                _showMessageNoPermissionLocation = value;
                NotifyPropertyChanged("ShowMessageNoPermissionLocation");
                NotifyPropertyChanged("ShowLocationFoundMessage");
                NotifyPropertyChanged("ShowLocationFoundLockedMessage");
            }
        }

        public bool ShowMessageLocationUnavailable {
            get { return _showMessageLocationUnavailable; }
            set {
                _showMessageLocationUnavailable = value;
                NotifyPropertyChanged("ShowMessageLocationUnavailable");
                NotifyPropertyChanged("ShowLocationFoundMessage");
                NotifyPropertyChanged("ShowLocationFoundLockedMessage");
            }
        }

        public bool IsBackChecker
        {
            get => _isBackChecker;
            set {
                _isBackChecker = value;
                NotifyPropertyChanged("IsBackChecker");
            }
        }

        public async void IsUserBackChecker() {
            var user =await _currentUserService.GetCurrentLoggedInUser();
            // With no user, IsBackChecker keeps its previous value, false by default.
            if (user == null) return;

            // The role is stored as an integer and compared to the BackChecker enum value.
            if(user?.TradeCensusRole == (int)TradeCensusRole.BackChecker)
            {
                IsBackChecker = true;
            }
            else
            {
                IsBackChecker = false;
            }
        }


        public Survey SurveyReference {
            get { return _surveyReference; }
            set {
                _surveyReference = value;
                NotifyPropertyChanged("SurveyReference");
                // RequiresGeoLocation is derived from this survey's template, so its change is
                // announced with it.
                NotifyPropertyChanged("RequiresGeoLocation");
            }
        }

        public Prospect ProspectReference { get; set; }

        public bool RequiresGeoLocation {
            get {
                var template = SurveyReference?.Template;
                // False when there is no survey, no template or no value for the template setting.
                return template?.RequiresGeolocation != null && SurveyReference.Template.RequiresGeolocation.Value;
            }
        }

        #endregion Bindable Properties

        public void TappedHandler(MapTapEventArgs args) {
            if (MapEnabled) {
                // Taps write only the override coordinates; GeoLatitude and GeoLongitude keep the
                // found position.
                SurveyReference.LatitudeOverride = args.Position.Latitude;
                SurveyReference.LongitudeOverride = args.Position.Longitude;
            }
        }

        public async void ContinueWithSurvey() {
            // Without a survey and its template there is nothing to check or save.
            if (SurveyReference == null || SurveyReference.Template == null) return;

            if (FullyAnswered) {
                if (!ReopendSurvey) {
                    // Only new surveys are saved here; a reopened survey goes to SurveyPage as it
                    // is.
                    await _surveyService.SaveSurveyAsync(SurveyReference, SurveyReference.Template.Questions, false);
                    // Questions tied to a prospect field through a non-empty field id have their
                    // answers saved one by one, after the survey itself.
                    foreach (var question in SurveyReference.Template.Questions.Where(q => q.ProspectFieldId != null && q.ProspectFieldId.Value != Guid.Empty))
                    {
                        await _questionManager.SaveAnswer(false, SurveyReference, question);
                    }
                }
                // Ending the search here means a pending long-wait prompt finds LoadingLocation
                // false and no longer appears.
                LoadingLocation = false;
                Navigate(typeof(SurveyPage), SurveyReference);
            } else {
                // When the check fails, a prompt appears only if a position search is still
                // running; a missing name shows just its hint.
                await ValidateTakesLongForGeolocationAction();
            }
        }

        internal override void Initialize(object parameter) {
            // A passed Survey is reopened as it is; a passed Prospect is kept so that Load can
            // look up its surveys or build a new one.
            if (parameter is Survey) {
                Survey contractedSurvey = (Survey)parameter;
                ReopendSurvey = true;
                SurveyReference = contractedSurvey;
            }
            else if (parameter is Prospect)
            {
                ProspectReference = (Prospect)parameter;
            }
        }

        protected override async void Load() {
            base.Load();

            if (ProspectReference != null)
            {
                // Reopen a draft or rejected survey of the prospect; otherwise a new survey prefilled with the prospect details is created
                var surveys = await _surveyService.GetSurveysByProspectId(ProspectReference.Id);
                // Only the first survey returned for the prospect is considered; if it is neither
                // draft nor rejected, a new survey is created below.
                if (surveys.Any())
                {
                    var survey = surveys.FirstOrDefault();
                    if (survey.StatusCode == Models.Enums.Survey.StatusCode.Draft || survey.StatusCode == Models.Enums.Survey.StatusCode.Rejected)
                    {
                        ReopendSurvey = true;
                        SurveyReference = survey;
                    }
                }
            }

            // An existing survey only gets its stored position shown; no location search starts
            // for it.
            if (ReopendSurvey || SurveyReference != null)
            {
                SetLocation();
            }
            else
            {
                try
                {
                    SurveyReference = await _surveyService.InitializeNewSurvey();
                }
                catch (Exception ex)
                {
                    // If a new survey cannot be created, the error message is shown and the page
                    // stays without a survey.
                    UserDialogService.Alert(ex.Message);
                    return;
                }
                if (ProspectReference != null)
                {
                    SetSurveyReferencePropertiesForProspect();
                    await _questionManager.PrefillSurvey(SurveyReference, ProspectReference);
                    // A prospect with both coordinates has already given the survey its location,
                    // so the device search is skipped.
                    if (SetLocation()) {
                        return;
                    }
                }
                // Reached for a new survey without a prospect, or whose prospect lacks
                // coordinates; StartLocationSearch returns at once when the template needs no
                // location.
                await StartLocationSearch();
            }
        }

        private void SetSurveyReferencePropertiesForProspect() {
            SurveyReference.ProspectId = ProspectReference.Id;
            SurveyReference.Prospect = ProspectReference;
            SurveyReference.Name = ProspectReference.Name;
            // Changing properties on the same survey raises no change event, so SurveyReference is
            // announced by hand; coordinates are copied only when the prospect has both.
            NotifyPropertyChanged("SurveyReference");
            if(ProspectReference.Latitude == null || ProspectReference.Longitude == null) return;

            SurveyReference.GeoLatitude = ProspectReference.Latitude.Value;
            SurveyReference.GeoLongitude = ProspectReference.Longitude.Value;
        }

        /// <summary>
        /// Returns true whenever GeoLatitude and GeoLongitude are both set, and false otherwise.
        /// </summary>
        private bool SetLocation() {
            if (SurveyReference.GeoLatitude == null) {
                return false;
            }
            if (SurveyReference.GeoLongitude == null) {
                return false;
            }
            // The map position comes from Latitude and Longitude, which are separate from the Geo
            // values, and is left unchanged when either is missing.
            if (SurveyReference.Latitude != null && SurveyReference.Longitude != null) {
                GeoCurrentPosition = new Position() { Latitude = (double)SurveyReference.Latitude.Value, Longitude = (double)SurveyReference.Longitude };
            }
            return true;
        }

        private void Geolocator_PositionError(object sender, PositionErrorEventArgs e) {
            LoadingLocation = false;
            // Unauthorized hides the user's marker and shows the permission hint; any other error
            // shows the unavailable hint and keeps the marker.
            if (e.Error == GeolocationError.Unauthorized) {
                ShowMessageNoPermissionLocation = true;
                IsShowingUser = false;
            } else {
                ShowMessageLocationUnavailable = true;
                IsShowingUser = true;
            }
        }

        private async Task StartLocationSearch() {
            if (!RequiresGeoLocation) {
                return;
            }
            LoadingLocation = true;
            // Both error hints are cleared, so a retry after choosing to wait starts without stale
            // messages.
            ShowMessageNoPermissionLocation = ShowMessageLocationUnavailable = false;
            try {
                // Not awaited: the 20 s prompt timer runs alongside the request, and if the
                // request has finished by then, LoadingLocation is false and no prompt shows.
                ValidateTakesLongForGeolocation();
                GeoCurrentPosition = await Geolocator.GetPositionAsync(_timeoutMilliseconds);
                IsShowingUser = true;
            } catch (GeolocationException gex) {
                LoadingLocation = false;
                if (gex.Error == GeolocationError.Unauthorized) {
                    ShowMessageNoPermissionLocation = true;
                    IsShowingUser = false;
                } else {
                    ShowMessageLocationUnavailable = true;
                }
            } catch (TaskCanceledException) {
            }
            // A found position, or one kept from an earlier search, becomes the survey's recorded
            // location and ends the search.
            if (GeoCurrentPosition != null) {
                SurveyReference.GeoLatitude = GeoCurrentPosition.Latitude;
                SurveyReference.GeoLongitude = GeoCurrentPosition.Longitude;
                LoadingLocation = false;
            }
        }

        private async void ValidateTakesLongForGeolocation() {

            // The prompt runs after the delay back on the main thread that started the search, and
            // what it throws comes out here instead of being lost.
            await Task.Delay(_timeoutMilliseconds);
            await ValidateTakesLongForGeolocationAction();
        }

        private async Task ValidateTakesLongForGeolocationAction() {
            // Asks only while a search is running. Choosing to wait with no position yet starts a
            // fresh search with its own timer; choosing manual placement, or a position that
            // arrived meanwhile, ends loading and enables the map for a tap.
            if (LoadingLocation) {
                var answerWasWait = await UserDialogService.ConfirmAsync(GetConfirmConfig());
                if (answerWasWait && GeoCurrentPosition == null) {
                    await StartLocationSearch();
                } else {
                    LoadingLocation = false;
                }
            }
        }

        private ConfirmConfig GetConfirmConfig() {
            // OK means keep waiting and Cancel means set the point by hand; the message gets the
            // timeout in whole seconds, 20000 / 1000 = 20.
            return new ConfirmConfig() {
                CancelText = Resources.Resources.GeoLocationLongDurationSetManual,
                OkText = Resources.Resources.GeoLocationLongDurationWait,
                Message = string.Format(Resources.Resources.GeoLocationLongDurationMessage, _timeoutMilliseconds / 1000),
                Title = Resources.Resources.Confirm
            };
        }
    }
}
