/*
 * Shows the outlet's contact details before a back check starts. Initialize receives the survey,
 * and Load resolves the survey's prospect and turns its fields into display lines. The prospect
 * comes from the survey if already attached, otherwise from the prospect service, and is stored
 * back on the survey. ContinueCommand pushes SurveyInitPage with the same survey. Initialize has
 * to run before Load; otherwise Survey is null and the list stays empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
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
    /// Shows the contact data of the chosen survey's outlet (its prospect) before the back checker
    /// continues into the survey.
    /// </summary>
    public class ContactInformationPageViewModel : BaseViewModel
    {
        private Survey _survey;

        public ContactInformationPageViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, ISurveyService surveyService, IDialogService dialogService, IDocumentContext documentContext, IProspectService prospectService, ICurrentUserService currentUserService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            ContactDetails = new ObservableCollection<string>();
            // The lambda reads Survey when the command runs, not when it is created.
            ContinueCommand = new Command(() => Navigate(typeof(SurveyInitPage), Survey));
        }

        public ICommand ContinueCommand { get; set; }

        /// <summary>
        /// Name, phones, e-mail and opening hours of the outlet; empty values are left out.
        /// </summary>
        public ObservableCollection<string> ContactDetails { get; set; }

        public Survey Survey
        {
            get { return _survey; }
            set
            {
                _survey = value;
                NotifyPropertyChanged("Survey");
            }
        }

        internal override void Initialize(object parameter)
        {
            // Any parameter that is not a Survey gives null, and Load then shows nothing.
            Survey = parameter as Survey;
        }

        protected override async void Load()
        {
            base.Load();
            ContactDetails.Clear();
            // Guid.Empty means no outlet is linked, so there is nothing to look up.
            if (Survey == null || Survey.ProspectId == Guid.Empty)
                return;

            // The assignment inside the null-coalescing fallback stores the fetched prospect on
            // the survey, so later pages reuse it without another lookup.
            var prospect = Survey.Prospect ?? (Survey.Prospect = await ProspectService.RetrieveProspectById(Survey.ProspectId));
            if (prospect == null)
                return;

            // Trim removes the separating space when one name part is empty, and it turns a name
            // with both parts empty into an empty string, which the filter then drops.
            var details = new[] { $"{prospect.FirstName} {prospect.LastName}".Trim(), prospect.BusinessPhone, prospect.MobilePhone, prospect.EmailAddress, prospect.OpeningHours };
            foreach (var detail in details.Where(d => !string.IsNullOrWhiteSpace(d)))
            {
                ContactDetails.Add(detail);
            }
        }
    }
}
