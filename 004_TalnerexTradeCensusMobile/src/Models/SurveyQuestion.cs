using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Models.Enums.SurveyQuestion;
using Talnerex.TradeCensus.Mobile.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Representing a survey question business object
    /// </summary>
    public sealed class SurveyQuestion : TrackableEntity
    {
        /// <summary>
        /// This field backs ShowQuestionText and starts as true.
        /// </summary>
        private bool _hideQuestion = true;
        private SurveyQuestionOption _selectedQuestionOption;
        private bool _isLastEntry;
        private IList<SurveyQuestionOption> _surveyQuestionOptions;
        private string _searchText;
        private bool _showMandatoryQuestionMessage;
        private bool _canHaveMultipleAnswers;
        private SurveyInitializationViewModel _initQuestionViewModel;

        /// <summary>
        /// Index of the question
        /// </summary>
        public int? Index { get; set; }

        /// <summary>
        /// Type of the survey question
        /// </summary>
        public SurveyAnswerType AnswerType { get; set; }

        /// <summary>
        /// Question text
        /// </summary>
        public string QuestionText { get; set; }

        /// <summary>
        /// Reference to the survey template to which the survey question is associated with
        /// </summary>
        public Guid? TemplateId { get; set; }

        /// <summary>
        /// Reffereence to the mandatory prospect field if such is associated with the question
        /// </summary>
        public Guid? ProspectFieldId { get; set; }

        /// <summary>
        /// Indicates if the question is active or inactive on BackOffice
        /// </summary>
        public StateCode StateCode { get; set; }

        /// <summary>
        /// Defined in the SurveyQuestion entity in BackOffice this field states if a question is mandatory
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Defined in the SurveyQuestion entity in BackOffice this field states if a question needs to be showed
        /// in a back check context and should be aswered only in such :do not confuse with IsForBackChecking as this is 
        /// the opposite that indicates if a question should show up in a Survey that hasn't been back checked
        /// </summary>
        public bool IsForBackChecking { get; set; }

        /// <summary>
        /// Only for the predefined questions from the field in the ccmp_referencebackcheck entity
        /// this indicates whether this question will be answered for the first time in the bc survey context
        /// </summary>
        public bool FirstBackChecking { get; set; }

        /// <summary>
        /// Defined on the BackOffice this field states the Id of the answer option that the the Parent question needs to have selected
        /// in order for the question to be showed
        /// </summary>
        public Guid? ShowForSelectedOption { get; set; }

        /// <summary>
        /// Defined on the BackOffice this field states the Id of the survey question that has to be answered
        /// before actually answering this current question
        /// </summary>
        public Guid? PrecedingQuestionId { get; set; }

        /// <summary>
        /// Defined on the BackOffice this field states the Id of the question in which one of its answers
        /// will determine this question's visibility
        /// </summary>
        public Guid? ParentQuestionId { get; set; }

        /// <summary>
        /// Indicated the question visibility defines how dependant questions and etc are shown
        /// </summary>
        public QuestionVisibility QuestionVisibility { get; set; }

        /// <summary>
        /// Possible options of chosing an answer for the question
        /// </summary>
        [Ignore]
        public IList<SurveyQuestionOption> SurveyQuestionOptions
        {
            // The options are not stored in the question row and must be loaded and assigned
            // separately.
            get { return _surveyQuestionOptions; }

            set { _surveyQuestionOptions = value; }
        }

        /// <summary>
        /// Determines if an answer of a question can have multiple options chosen.
        /// 
        /// Otherwise it has only one option only available when it is an Yes or NO question (Yes Or No Or NA)
        /// </summary>
        public bool CanHaveMultipleAnswers
        {
            // Unlike the options list, this flag is stored in the table.
            get { return _canHaveMultipleAnswers; }

            set { _canHaveMultipleAnswers = value; }
        }

        /// <summary>
        /// Indicates if the current question instance is the last in the question collection
        /// and is used in order to turn off the bottom line on the UI
        /// </summary>
        [Ignore]
        public bool IsLastEntry
        {
            get { return _isLastEntry; }

            set
            {
                _isLastEntry = value;
                RaisePropertyChanged(nameof(IsLastEntry));
            }
        }

        /// <summary>
        /// Returns a filterable survey options list to be used on the search bar complex behaviour
        /// </summary>
        [Ignore]
        public IEnumerable<SurveyQuestionOption> SurveyQuestionOptionsFilterable
        {
            get
            {
                // Filtering applies only when there are options, the question text is hidden, and
                // some search text has been entered. In every other case the full list is
                // returned.
                if (_surveyQuestionOptions != null
                    && _surveyQuestionOptions.Any()
                    && !ShowQuestionText
                    && !string.IsNullOrEmpty(SearchText))
                {
                    // Matching is a lowercase substring test. For example, the search "co" matches
                    // "Coffee" and "Taco".
                    var surveyQuestionOptions = _surveyQuestionOptions.Where(s => s.Value.ToLower().Contains(SearchText.ToLower())).ToList();
                    // The filtered result is kept so that the SearchText setter can compare its
                    // matches against it.
                    StoreFilter(surveyQuestionOptions);
                    return surveyQuestionOptions;
                }
                else
                {
                    // Resetting the stored filter to empty means the next search always counts as
                    // a change if it has any matches.
                    ClearFilter();
                    return _surveyQuestionOptions;
                }
            }
        }

        /// <summary>
        /// Indicates if a question can have dependent questions
        /// </summary>
        [Ignore]
        public bool CanHaveDependentQuestions
        {
            get
            {
                // True for MultipleOptions, YesOrNo and YesNoOrNa answer types, and false for all
                // other types.
                return !(AnswerType
                            != SurveyAnswerType.MultipleOptions &&
                        AnswerType !=
                        SurveyAnswerType.YesOrNo) || this.AnswerType == SurveyAnswerType.YesNoOrNa;
            }
        }

        /// <summary>
        /// The Survey Answer to this question
        /// </summary>
        [Ignore]
        public SurveyQuestionAnswer Answer { get; set; }

        /// <summary>
        /// Currently selected question option
        /// </summary>
        [Ignore]
        public SurveyQuestionOption SelectedAnswerOption
        {
            get { return _selectedQuestionOption; }

            set
            {
                // Clearing the value deselects the current option. Assigning a new option marks it
                // selected but leaves the previous option's IsSelected unchanged.
                if (value == null)
                {
                    if (_selectedQuestionOption != null)
                        _selectedQuestionOption.IsSelected = false;

                    _selectedQuestionOption = null;
                }
                else
                {
                    _selectedQuestionOption = value;
                    _selectedQuestionOption.IsSelected = true;
                }

                RaisePropertyChanged(nameof(SelectedAnswerOption));
            }
        }

        /// <summary>
        /// Indicates whether the search bar needs to be displayed
        /// </summary>
        [Ignore]
        public bool ShowSearchBar
        {
            get
            {
                // The search bar appears only for more than 10 options. For example, 11 options
                // show it and 10 do not.
                return SurveyQuestionOptions != null &&
                    SurveyQuestionOptions.Any() &&
                       SurveyQuestionOptions.Count > 10;
            }
        }

        /// <summary>
        /// Indicates whether the question needs to be displayed
        /// </summary>
        [Ignore]
        public bool ShowQuestionText
        {
            get { return this._hideQuestion; }

            set
            {
                this._hideQuestion = value;
                RaisePropertyChanged(nameof(ShowQuestionText));
                // The filterable list depends on ShowQuestionText, so it is refreshed together
                // with it.
                RaisePropertyChanged(nameof(SurveyQuestionOptionsFilterable));
            }
        }

        /// <summary>
        /// Indicates whether the mendatory question warning needs to be displayed
        /// </summary>
        [Ignore]
        public bool ShowMandatoryQuestionMessage
        {
            get { return _showMandatoryQuestionMessage; }

            set
            {
                _showMandatoryQuestionMessage = value;

                RaisePropertyChanged(nameof(ShowMandatoryQuestionMessage));
            }
        }

        /// <summary>
        /// Text entered in serch text bar for complex list behaviour
        /// </summary>
        [Ignore]
        public string SearchText
        {
            get { return _searchText; }

            set
            {
                // Setting the same text again does nothing, so no notifications are raised for it.
                if (value != _searchText)
                {
                    _searchText = value;
                    RaisePropertyChanged(nameof(SearchText));
                    // The filter is recomputed here only to compare it with the last stored filter.
                    // The getter produces the actual list. A cleared search matches every
                    // option; a question without loaded options matches none.
                    var apptFiltered = (this._surveyQuestionOptions ?? new List<SurveyQuestionOption>()).Where(s => s.Value.ToLower().Contains((SearchText ?? string.Empty).ToLower())).ToList();

                    // Need to raise the notification only when there is actual chage with filtering
                    if (!this._filteredOptions.SequenceEqual(apptFiltered))
                    {
                        RaisePropertyChanged(nameof(SurveyQuestionOptionsFilterable));
                    }
                }
            }
        }

        [Ignore]
        public SurveyInitializationViewModel InitQuestionViewModel
        {
            get
            {
                return _initQuestionViewModel;
            }

            set
            {
                _initQuestionViewModel = value;
                RaisePropertyChanged(nameof(InitQuestionViewModel));
            }
        }

        /// <summary>
        /// Raises the answer changed notification
        /// </summary>
        public void RaiseAnswerChangedNotification()
        {
            RaisePropertyChanged(nameof(Answer));
        }

        /// <summary>
        /// Clears the filter options
        /// </summary>
        private void ClearFilter()
        {
            this._filteredOptions = new List<SurveyQuestionOption>();
        }

        /// <summary>
        /// Stores the current filter
        /// </summary>
        /// <param name="filteredOptions">filtered options</param>
        private void StoreFilter(IEnumerable<SurveyQuestionOption> filteredOptions)
        {
            this._filteredOptions = filteredOptions.ToList();
        }

        /// <summary>
        /// Starts empty so that the comparison in SearchText works before the filterable
        /// getter has ever run.
        /// </summary>
        private IList<SurveyQuestionOption> _filteredOptions = new List<SurveyQuestionOption>();
    }
}
