/*
 * Lists the surveys waiting for back check and hands the chosen one on. Load asks the survey
 * service for surveys with back-check status Pending, sorts them by CreatedOn and refills the
 * bound collection. It then marks the final entry and sets the availability flag. SelectionChanged
 * keeps exactly one survey selected and loads its template if the survey has none. It then pushes
 * ContactInformationPage with that survey as the constructor parameter. The collection is created
 * once in the constructor and only cleared and refilled, so the list binding stays attached to the
 * same instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.Views;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    /// <summary>
    /// Lists the surveys waiting for the back checker (back-check status Pending), newest first,
    /// and opens the chosen one through its outlet's contact information.
    /// </summary>
    public class BackCheckSurveyPageViewModel : BaseViewModel
    {
        private readonly ISurveyService _surveyService;
        /// <summary>
        /// Backing value for the two opposite message flags below.
        /// </summary>
        private bool _backCheckSurveyAvailable;

        public BackCheckSurveyPageViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, ISurveyService surveyService, IDialogService dialogService, IDocumentContext documentContext, IProspectService prospectService, ICurrentUserService currentUserService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            _surveyService = surveyService;
            BackCheckSurveys = new ObservableCollection<Survey>();
        }

        public ObservableCollection<Survey> BackCheckSurveys { get; set; }

        public bool BackCheckSurveyAvailable
        {
            get { return _backCheckSurveyAvailable; }
            set
            {
                _backCheckSurveyAvailable = value;
                // Only the two derived properties are notified, because the page binds to them and
                // not to BackCheckSurveyAvailable itself.
                NotifyPropertyChanged("MessageOnBackCheckSurveysAvailable");
                NotifyPropertyChanged("MessageOnNoBackCheckSurvey");
            }
        }

        public bool MessageOnBackCheckSurveysAvailable
        {
            get { return BackCheckSurveyAvailable; }
        }

        public bool MessageOnNoBackCheckSurvey
        {
            get { return !BackCheckSurveyAvailable; }
        }

        /// <summary>
        /// A null selection (a tap on something that is not a Survey) is ignored.
        /// </summary>
        public async void SelectionChanged(Survey selectedSurvey)
        {
            if (selectedSurvey == null)
                return;

            // Clears every flag first, so at most one survey in the list is selected at a time.
            foreach (Survey survey in BackCheckSurveys)
            {
                survey.IsSelected = false;
            }
            selectedSurvey.IsSelected = true;

            // The template is fetched only when missing and is stored on the survey, so the
            // following pages receive it with the survey.
            if (selectedSurvey.Template == null)
            {
                selectedSurvey.Template = await _surveyService.GetSurveyTemplateById(selectedSurvey.TemplateId);
            }

            await Task.Delay(100);
            // The survey is non-null here, so Navigate passes it to the page's constructor, and
            // the push is not animated.
            Navigate(typeof(ContactInformationPage), selectedSurvey, false);
        }

        protected override async void Load()
        {
            base.Load();
            // Cleared on every appearance, so returning to the page does not duplicate entries.
            BackCheckSurveys.Clear();

            IEnumerable<Survey> backCheckSurveys = await _surveyService.GetSurveysByBackCheckStatus(Models.Enums.Survey.BackCheckStatusCode.Pending);
            // A null result from the service is treated as an empty list.
            foreach (Survey survey in (backCheckSurveys ?? Enumerable.Empty<Survey>()).OrderByDescending(s => s.CreatedOn))
            {
                BackCheckSurveys.Add(survey);
            }

            // Because the order is newest first, the entry flagged here is the oldest survey; an
            // empty list leaves no flag and marks nothing available.
            Survey entry = BackCheckSurveys.LastOrDefault();
            BackCheckSurveyAvailable = entry != null;
            if (entry != null)
            {
                entry.IsLastEntry = true;
            }
        }
    }
}
