using System;
using System.Collections.Generic;
using Talnerex.TradeCensus.Mobile.Models.Enums.Survey;
using Talnerex.SEM.Synchronization;
using SQLite;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Representing a survey business object
    /// </summary>
    public sealed class Survey : TrackableEntity
    {
        private bool _isSelected;
        private bool _isLastEntry;

        /// <summary>
        /// Auto generated name for the particular survey instance
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Reference Id of the survey template
        /// </summary>
        public Guid TemplateId { get; set; }

        /// <summary>
        /// Unique identifiable Id found on the checklist questionnaire
        /// </summary>
        public string SurveyId { get; set; }

        /// <summary>
        /// The date when the user has actually completed the survey
        /// </summary>
        public DateTime? CompletionDate { get; set; }

        /// <summary>
        /// Flag stating if the survey has been completed
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        /// This is nullable, so a survey that was never resubmitted can carry no count at all.
        /// </summary>
        public int? ResubmissionCounter { get; set; }

        /// <summary>
        /// This is the survey template which has the information for the specific survey like its name, version,
        /// and header information (id of survey and type of template)
        /// It can be supplied throuh the cloud server or created after the synchronization process was done
        /// </summary>
        [Ignore]
        public TradeCensusSurveyTemplate Template { get; set; }

        /// <summary>
        /// State code of the survey
        /// </summary>
        public StateCode StateCode { get; set; }

        /// <summary>
        /// Field back checker can add a comment when back checking to the survey
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Geo coordinates at the time of the survey taking
        /// </summary>
        public double? GeoLatitude { get; set; }

        /// <summary>
        /// Geo coordinates at the time of the survey taking
        /// </summary>
        public double? GeoLongitude { get; set; }

        /// <summary>
        /// Geo coordinates that the Field back checker can override when back checking the survey
        /// </summary>
        public double? LatitudeOverride { get; set; }

        /// <summary>
        /// Geo coordinates that the Field back checker can override when back checking the survey
        /// </summary>
        public double? LongitudeOverride { get; set; }

        /// <summary>
        /// Refference to the prospect to which the survey is associated with
        /// </summary>
        public Guid ProspectId { get; set; }

        /// <summary>
        /// Refference to the Trade Census Territory that then survey is associated with
        /// </summary>
        public Guid? TradeCensusTerritoryId { get; set; }

        /// <summary>
        /// Refference to the Accomplishment that the survey is associated with
        /// </summary>
        public Guid? AccomplishmentId { get; set; }

        /// <summary>
        /// Status Code of the survey
        /// Used to indicate of the survey has passeed all the necessary checks and is validated
        /// </summary>
        public StatusCode StatusCode { get; set; }

        /// <summary>
        /// Indicates if the survey is last in a collection shown on the UI to turn of it's bottom line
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
        /// Indicates if the survey is selected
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

        /// <summary>
        /// Answers and Prospect are not stored with the survey row and must be filled in by the
        /// caller after loading.
        /// </summary>
        [Ignore]
        public IList<SurveyQuestionAnswer> Answers { get; set; }

        [Ignore]
        public Prospect Prospect { get; set; }

        /// <summary>
        /// Returns the latitude override if set, otherwise the original latitude;
        /// double.MinValue when there is no original latitude
        /// </summary>
        [Ignore]
        public double? Latitude
        {
            get
            {
                // A null GeoLatitude yields double.MinValue even when LatitudeOverride is set, so
                // the override only takes effect when an original reading exists.
                if (GeoLatitude == null)
                {
                    return double.MinValue;
                }

                // The back checker's override wins over the captured coordinate whenever it is
                // present.
                return LatitudeOverride ?? GeoLatitude;
            }
        }

        /// <summary>
        /// Returns the longitude override if set, otherwise the original longitude;
        /// double.MinValue when there is no original longitude
        /// </summary>
        [Ignore]
        public double? Longitude
        {
            get
            {
                // The same rule as Latitude applies: with no original longitude, the result is
                // double.MinValue regardless of any override.
                if (GeoLongitude == null)
                {
                    return double.MinValue;
                }

                return LongitudeOverride ?? GeoLongitude;
            }
        }

        /// <summary>
        /// Username of the survey taker
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Username of the back checker user
        /// </summary>
        public string BackCheckerUsername { get; set; }

        /// <summary>
        /// Back check status of the survey
        /// </summary>
        public BackCheckStatusCode BackCheckStatus { get; set; }

        /// <summary>
        /// Assigned internal user to back check the survey
        /// </summary>
        public Guid InternalBackChecker { get; set; }

        /// <summary>
        /// Assigned external user to back check the survey
        /// </summary>
        public Guid ExternalBackChecker { get; set; }
    }
}
