using Talnerex.SEM.Synchronization;
using System;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Represents an accomplishment instance
    /// </summary>
    public class Accomplishment : TrackableEntity
    {
        /// <summary>
        /// Name of the accomplishment
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Refference to the Territory which the accomplishment is associated with
        /// </summary>
        public Guid? TerritoryId { get; set; }

        /// <summary>
        /// Refference to the External user which owns the accomplishment
        /// </summary>
        public Guid? ExternalUserId { get; set; }

        /// <summary>
        /// Refference to the internal user which owns the accomplishment
        /// </summary>
        public Guid? InternalUserId { get; set; }

        /// <summary>
        /// A count of how many surveys associated with the accomplishment have passed the validation process
        /// and are approved
        /// </summary>
        public int? ApprovedSurveysCount { get; set; }

        /// <summary>
        /// A count of how many surveys associated with the accomplishment were initially assigned to a user
        /// but has returned to him as rejected because of a failed back check
        /// </summary>
        public int? RejectedSurveysCount { get; set; }

        /// <summary>
        /// A count of all the surveys submitted with the accomplishment
        /// </summary>
        public int? SubmittedSurveysCount { get; set; }

        /// <summary>
        /// A ration showing how many prospects does the accomplishment holder need to visit before submittig 
        /// a full survey for them
        /// </summary>
        public int? CoverageRatio { get; set; }
    }
}
