using Talnerex.SEM.Synchronization;
using System;
using System.Collections.Generic;
using SQLite;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Represents a trade census survey template
    /// </summary>
    public sealed class TradeCensusSurveyTemplate : TrackableEntity
    {
        /// <summary>
        /// Name of the template
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Start of the template validity
        /// </summary>
        public DateTime? ValidFrom { get; set; }

        /// <summary>
        /// End of the template validity
        /// </summary>
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// State code of the template: 0 active, 1 inactive
        /// </summary>
        public int StateCode { get; set; }

        /// <summary>
        /// Indicates if a survey of this template needs the geo location of the outlet
        /// </summary>
        public bool? RequiresGeolocation { get; set; }

        /// <summary>
        /// Questions of the template, loaded separately
        /// </summary>
        [Ignore]
        public IList<SurveyQuestion> Questions { get; set; }
    }
}
