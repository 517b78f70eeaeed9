/*
 * Shows the prospects still in status New that have no survey yet, as a list the user can search
 * and pick from to start a survey. Load clears the list, reads New and Contacted prospects from
 * the prospect service and drops those already linked to a survey. It hands the rest to
 * OrderProspects, which fetches the device position when any prospect has coordinates and fills
 * ProspectSurveys nearest first, then the others by city, street and name. The bound message flags
 * are computed from ProspectSurveyAvailable, AllProspectSurveysCompleted and LoadingLocation, so
 * each setter raises change events for the flags that read it. Picking a prospect marks it
 * selected and opens the survey start page with it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Common.CommandPattern;
using Talnerex.TradeCensus.Mobile.Events;
using Talnerex.TradeCensus.Mobile.Managers;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.Views;
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Talnerex.SEM.SharePoint;

namespace Talnerex.TradeCensus.Mobile.ViewModels {
    public class PrefilledSurveyPageViewModel : BaseViewModel {
        #region Attributes

        private readonly ISurveyService _surveyService;
        private bool _prospectSurveyAvailable;
        private bool _prospectSurveyCompleted;
        private string _searchText;
        private Position _geoCurrentPosition;
        private bool _loadingLocation;
        /// <summary>
        /// Used as the position request timeout: 20000 ms, so a lookup that finds no fix within 20
        /// seconds ends.
        /// </summary>
        private readonly int _timeoutMilliseconds = 20000;

        #endregion Attributes

        public PrefilledSurveyPageViewModel(INavigation navigation, IAnalyticsService analyticsService,
            ISynchronizationContext synchronizationContext, ISurveyService surveyService, IProspectService prospectService, IDialogService dialogService, IDocumentContext documentContext, IGeolocator geoLocator, ICurrentUserService currentUserService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService) {
            _surveyService = surveyService;
            Geolocator = geoLocator;
            ProspectSurveys = new ObservableCollection<Prospect>();
        }

        #region Bindable Properties

        /// <summary>
        /// Set again on each load and by the filter; its setter raises events only for the two
        /// message flags that read it, not for itself.
        /// </summary>
        public bool ProspectSurveyAvailable {
            get { return _prospectSurveyAvailable; }
            set {
                _prospectSurveyAvailable = value;
                NotifyPropertyChanged("MessageOnProspectSurveysAvailable");
                NotifyPropertyChanged("MessageOnNoProspectSurvey");
            }
        }

        public bool AllProspectSurveysCompleted {
            // Reads false while the position is being fetched, which is why the LoadingLocation
            // setter also raises this property's change event.
            get { return _prospectSurveyCompleted && !LoadingLocation; }
            set {
                _prospectSurveyCompleted = value;
                NotifyPropertyChanged("AllProspectSurveysCompleted");
                NotifyPropertyChanged("MessageOnProspectSurveysAvailable");
                NotifyPropertyChanged("MessageOnNoProspectSurvey");
            }
        }

        public bool MessageOnProspectSurveysAvailable {
            // True once prospects are listed, the completed flag is off and no position lookup is
            // running; when ProspectSurveyAvailable is true the no-prospect flag is already false.
            get { return ProspectSurveyAvailable && !MessageOnNoProspectSurvey && !AllProspectSurveysCompleted && !LoadingLocation; }
        }

        public bool MessageOnNoProspectSurvey {
            // Shown when there is no prospect at all in status New or Contacted, since a load that
            // lists nothing otherwise sets the completed flag.
            get { return !ProspectSurveyAvailable && !AllProspectSurveysCompleted && !LoadingLocation; }
        }


        public ObservableCollection<Prospect> ProspectSurveys { get; set; }

        public bool LoadingLocation {
            get { return _loadingLocation; }
            set {
                _loadingLocation = value;
                NotifyPropertyChanged("LoadingLocation");
                NotifyPropertyChanged("MessageOnProspectSurveysAvailable");
                NotifyPropertyChanged("MessageOnNoProspectSurvey");
                NotifyPropertyChanged("AllProspectSurveysCompleted");
            }
        }

        public string SearchText {
            get { return _searchText; }
            set {
                _searchText = value;
                NotifyPropertyChanged("SearchText");
                NotifyPropertyChanged("ProspectSurveysFiltered");
            }
        }

        /// <summary>
        /// Returns a new collection when search text is set, and otherwise the ProspectSurveys
        /// instance itself. Matching is a case-insensitive substring test on name, city, street,
        /// region and postal code, skipping null fields; for the search "ber" a prospect in the
        /// city "Berlin" is kept. Reading it moves the IsLastEntry flag on the shared Prospect
        /// objects, and a non-empty result sets ProspectSurveyAvailable.
        /// </summary>
        public ObservableCollection<Prospect> ProspectSurveysFiltered {
            get {
                if (ProspectSurveys != null && ProspectSurveys.Any() && !string.IsNullOrEmpty(SearchText)) {
                    string searchString = SearchText.ToLower();
                    var filtered =
                        ProspectSurveys.Where(
                            s =>
                                (s.Name != null && s.Name.ToLower().Contains(searchString)) ||
                                (s.City != null && s.City.ToLower().Contains(searchString)) ||
                                (s.Street != null && s.Street.ToLower().Contains(searchString)) ||
                                (s.Region != null && s.Region.ToLower().Contains(searchString)) ||
                                (s.PostalCode != null && s.PostalCode.ToLower().Contains(searchString))).ToObservableCollection();

                    SetLastItem(filtered);

                    return filtered;
                } else {
                    // Without a search, IsLastEntry is cleared on every item, including the last
                    // one of the full list.
                    ResetLastItem(ProspectSurveys);
                    return ProspectSurveys;
                }
            }
        }

        private static void ResetLastItem(ObservableCollection<Prospect> items) {
            // Null or empty lists are left alone.
            if(items == null || !items.Any()) return;

            foreach (var item in items) {
                item.IsLastEntry = false;
            }
        }

        private void SetLastItem(ObservableCollection<Prospect> items) {
            // Clearing first leaves exactly one item of this list flagged; an empty list leaves
            // ProspectSurveyAvailable untouched.
            ResetLastItem(items);

            var lastProspect = items.LastOrDefault();
            if(lastProspect == null) return;

            ProspectSurveyAvailable = true;
            lastProspect.IsLastEntry = true;
        }

        public IGeolocator Geolocator { get; set; }

        public Position GeoCurrentPosition {
            get { return _geoCurrentPosition; }
            set {
                _geoCurrentPosition = value;
                NotifyPropertyChanged("GeoCurrentPosition");
            }
        }
        #endregion Bindable Properties

        #region Commands
        public async void SelectionChanged(Prospect selectedProspect) {
            // Ignored when nothing is picked or the list is empty; otherwise every other prospect
            // loses IsSelected, so only the picked one is marked when SurveyInitPage opens after a
            // 100 ms pause.
            if(selectedProspect == null || ProspectSurveys == null || !ProspectSurveys.Any()) return;
            foreach (var survey in ProspectSurveys) {
                survey.IsSelected = false;
            }
            selectedProspect.IsSelected = true;
            await Task.Delay(100);
            Navigate(typeof(SurveyInitPage), selectedProspect,false);
        }

        #endregion Commands

        protected override async void Load()
        {
            base.Load();
            // Clearing first stops a reload from adding the same prospects twice; the available
            // flag goes with the list and is set again only when this load finds prospects.
            ProspectSurveys.Clear();
            ProspectSurveyAvailable = false;

            var activeProspects = await ProspectService.RetrieveProspectsByState(Models.Enums.Prospect.StatusCode.New);

            // Contacted prospects are read only to tell "all done" apart from "nothing at all"
            // when no New prospect is left.
            var inActiveProspects = await ProspectService.RetrieveProspectsByState(Models.Enums.Prospect.StatusCode.Contacted);
            if (activeProspects == null || !activeProspects.Any()) {
                // With no New prospect, the completed view shows when some prospects are
                // Contacted, and the no-prospect message shows when none are.
                AllProspectSurveysCompleted = inActiveProspects.Any();
                return;
            }

            var surveysWithProspect = await _surveyService.GetSurveysWithProspectId();
            // Narrows the New prospects using the surveys that carry a prospect id; only what
            // remains is ordered and listed.
            var filteredProspects = ProspectManager.FilterProspectsWithoutSurvey(activeProspects, surveysWithProspect);
            
            await OrderProspects(filteredProspects);
            // Reads the full list, so a search still active during reload does not decide whether
            // "all completed" shows.
            AllProspectSurveysCompleted = !ProspectSurveys.Any();
        }

        private async Task OrderProspects(IEnumerable<Prospect> prospects)
        {
            // LoadingLocation stays true across the position lookup, hiding all three messages
            // until it ends, for up to the 20 s timeout.
            LoadingLocation = true;
            if (prospects.Any(p => p.Latitude.HasValue && p.Longitude.HasValue)) {
                await UpdateMyPosition();
            }
            LoadingLocation = false;
            IEnumerable<Prospect> additionalProspects;
            // A position kept from an earlier load is reused when this lookup failed or was
            // skipped.
            if (GeoCurrentPosition != null) {
                var geolocationProspects =prospects.Where(p => p.Latitude.HasValue && p.Longitude.HasValue);
                CalculateDistanceForGeoProspects(geolocationProspects);

                // Prospects with both coordinates come first, nearest to the user first; Except
                // then removes them from the rest using the Prospect type's equality.
                foreach (var prospect in geolocationProspects.OrderBy(p => p.DistanceToUser)) {
                    ProspectSurveys.Add(prospect);
                }
                additionalProspects = prospects.Except(geolocationProspects);
            } else {
                additionalProspects = prospects;
            }

            // Prospects without coordinates, or all of them when no position is known, follow
            // sorted by city, then street, then name.
            foreach (var prospect in additionalProspects.OrderBy(p => p.City).ThenBy(p => p.Street).ThenBy(p => p.Name)) {
                ProspectSurveys.Add(prospect);
            }
            // Marks the last listed prospect and sets ProspectSurveyAvailable when the list is not
            // empty.
            SetLastItem(ProspectSurveys);
        }

        private void CalculateDistanceForGeoProspects(IEnumerable<Prospect> prospects) {
            foreach (var prospect in prospects) {
                // Only called for prospects with both coordinates, so reading Value cannot fail
                // here.
                prospect.DistanceToUser = GeoManager.CalculateDistanceBetweenCoordinates(GeoCurrentPosition.Latitude, GeoCurrentPosition.Longitude, prospect.Latitude.Value, prospect.Longitude.Value);
            }
        }

        private async Task UpdateMyPosition() {
            try {
                // Any failure is swallowed and GeoCurrentPosition keeps its earlier value, so
                // ordering falls back to the address sort when no position was ever found.
                GeoCurrentPosition = await Geolocator.GetPositionAsync(_timeoutMilliseconds);
            } catch (System.Exception) {}
        }
    }
}
