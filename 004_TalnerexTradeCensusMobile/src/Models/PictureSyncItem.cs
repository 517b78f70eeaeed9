using Talnerex.SEM.Synchronization;
using System;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Representing a picture from a survey sync item
    /// </summary>
    public class PictureSyncItem : TrackableEntity
    {
        /// <summary>
        /// QuestionAsAttachment id
        /// </summary>
        public Guid AnswerId { get; set; }

        /// <summary>
        /// SharePoint file id
        /// </summary>
        public Guid FileId { get; set; }
    }
}
