using Talnerex.SEM.Synchronization;
using System;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// represents an answer of a task template survey question option
    /// </summary>
    public sealed class QuestionOptionAnswer : TrackableEntity
    {
        /// <summary>
        /// The selected answer key
        /// </summary>
        public Guid QuestionOptionId { get; set; }

        /// <summary>
        /// Refference to an unique question answer
        /// </summary>
        public Guid AnswerId { get; set; }
    }
}
