using System;

namespace Talnerex.SEM.Synchronization
{
    /// <summary>
    /// Entity containing values about date of creation and/or update.
    /// </summary>
    public abstract class TrackableEntity : Entity, ITrackableEntity
    {
        /// <summary>
        /// Gets or sets the date of creation.
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets the date of update.
        /// </summary>
        public DateTime ModifiedOn { get; set; }
    }
}
