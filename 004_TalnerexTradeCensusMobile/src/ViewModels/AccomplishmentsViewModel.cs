/*
 * Fills the accomplishments page each time it appears. Load reads the current user's
 * accomplishment record through the accomplishment service and derives two values from its
 * submitted, approved and rejected counts: the pending count and the quality ratio. It copies the
 * stored coverage ratio as it is, then counts the prospects from the prospect service. Every value
 * goes into a bindable property whose setter raises change notification, so the page updates after
 * each assignment. Load is async void, so the survey figures can be on screen while the prospect
 * retrieval is still running.
 */
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    /// <summary>
    /// The user's survey counts and ratios from the accomplishment record, and the outlets to visit
    /// from the prospects.
    /// </summary>
    public class AccomplishmentsViewModel : BaseViewModel
    {
        private readonly IAccomplishmentService _accomplishmentService;
        private bool _showRequiredOutletsAndRatio;
        /// <summary>
        /// Number of prospects the prospect service returned; zero when it returned null.
        /// </summary>
        private int _requiredOutlets;
        private int _approvedSurveyCount;
        private int _rejectedSurveyCount;
        private int _pendingApprovalSurveyCount;
        /// <summary>
        /// Held as a percentage from 0 to 100, not as a fraction from 0 to 1.
        /// </summary>
        private double _qualityRatio;
        private double _coverageRatio;

        public AccomplishmentsViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, IDialogService dialogService, IDocumentContext documentContext, IProspectService prospectService, ICurrentUserService currentUserService, ISurveyService surveyService, IAccomplishmentService accomplishmentService)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            _accomplishmentService = accomplishmentService;
        }

        /// <summary>
        /// Outlets and coverage only mean something when the user has prospects.
        /// </summary>
        public bool ShowRequiredOutletsAndRatio
        {
            get { return _showRequiredOutletsAndRatio; }
            set
            {
                _showRequiredOutletsAndRatio = value;
                NotifyPropertyChanged("ShowRequiredOutletsAndRatio");
            }
        }

        public int RequiredOutlets
        {
            get { return _requiredOutlets; }
            set
            {
                _requiredOutlets = value;
                NotifyPropertyChanged("RequiredOutlets");
            }
        }

        public int ApprovedSurveyCount
        {
            get { return _approvedSurveyCount; }
            set
            {
                _approvedSurveyCount = value;
                NotifyPropertyChanged("ApprovedSurveyCount");
            }
        }

        public int RejectedSurveyCount
        {
            get { return _rejectedSurveyCount; }
            set
            {
                _rejectedSurveyCount = value;
                NotifyPropertyChanged("RejectedSurveyCount");
            }
        }

        public int PendingApprovalSurveyCount
        {
            get { return _pendingApprovalSurveyCount; }
            set
            {
                _pendingApprovalSurveyCount = value;
                NotifyPropertyChanged("PendingApprovalSurveyCount");
            }
        }

        /// <summary>
        /// Approved surveys in percent of the reviewed (approved or rejected) ones.
        /// </summary>
        public double QualityRatio
        {
            get { return _qualityRatio; }
            set
            {
                _qualityRatio = value;
                NotifyPropertyChanged("QualityRatio");
            }
        }

        /// <summary>
        /// Contacted prospects in percent of all, as the last recalculation stored it.
        /// </summary>
        public double CoverageRatio
        {
            get { return _coverageRatio; }
            set
            {
                _coverageRatio = value;
                NotifyPropertyChanged("CoverageRatio");
            }
        }

        /// <summary>
        /// Pending surveys are the submitted ones neither approved nor rejected yet. A user without
        /// an accomplishment record sees zeros.
        /// </summary>
        protected override async void Load()
        {
            base.Load();
            // The fallback object lets the lines below read the counts with no null check on the
            // record itself.
            Accomplishment accomplishment = await _accomplishmentService.GetAccomplishmentsForCurrentUser() ?? new Accomplishment();
            int approved = accomplishment.ApprovedSurveysCount ?? 0;
            int rejected = accomplishment.RejectedSurveysCount ?? 0;
            ApprovedSurveyCount = approved;
            RejectedSurveyCount = rejected;
            // Pending is submitted minus approved minus rejected, for example 10 - 6 - 2 = 2.
            // Nothing clamps the result, so stored counts where approved plus rejected exceed
            // submitted give a negative number.
            PendingApprovalSurveyCount = (accomplishment.SubmittedSurveysCount ?? 0) - approved - rejected;
            // The zero check avoids dividing by zero when nothing has been reviewed, and 100.0
            // makes the division floating point: 6 approved and 2 rejected give 600 / 8 = 75.0.
            QualityRatio = approved + rejected == 0 ? 0 : approved * 100.0 / (approved + rejected);
            // Copied as stored on the record; nothing here recalculates it from the prospects.
            CoverageRatio = accomplishment.CoverageRatio ?? 0;

            // Second awaited call; the survey figures above are already assigned and notified
            // before this returns.
            var prospects = await ProspectService.RetrieveAllProspects();
            RequiredOutlets = prospects?.Count ?? 0;
            // Set last, after RequiredOutlets, so it reflects the count just retrieved.
            ShowRequiredOutletsAndRatio = RequiredOutlets > 0;
        }
    }
}
