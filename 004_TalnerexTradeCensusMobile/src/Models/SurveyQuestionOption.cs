using Talnerex.SEM.Synchronization;
using System;
using SQLite;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Represents an answer option of a survey question
    /// </summary>
    public sealed class SurveyQuestionOption : TrackableEntity
    {
        private bool _isSelected;

        /// <summary>
        /// Name of the option
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value of the option, shown and searched on the UI
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Refference to the question the option belongs to
        /// </summary>
        public Guid SurveyQuestionId { get; set; }

        /// <summary>
        /// Refference to the question shown when this option is chosen
        /// </summary>
        public Guid? DependentSurveyQuestionId { get; set; }

        /// <summary>
        /// Indicates if the option is selected
        /// </summary>
        [Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }

            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }
}
