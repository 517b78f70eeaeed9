using Talnerex.SEM.Synchronization;
using System;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Represents a dataverse field
    /// </summary>
    public class Field : TrackableEntity
    {
        public string DisplayName { get; set; }

        public string LogicalName { get; set; }

        public int FieldType { get; set; }

        /// <summary>
        /// This is nullable, so a field can be stored without a linked id.
        /// </summary>
        public Guid? FieldId { get; set; }
    }
}
