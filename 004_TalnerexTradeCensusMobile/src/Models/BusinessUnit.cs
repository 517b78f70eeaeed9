using Talnerex.SEM.Synchronization;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model classs
    /// Represents a business unit business object
    /// </summary>
    public sealed class BusinessUnit : TrackableEntity
    {
        /// <summary>
        /// Name of the business unit
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// URL to the associated with the buisness unit sharepoint
        /// </summary>
        public string SharePointUrl { get; set; }

        /// <summary>
        /// Boolean determining if there will be a specified folder with business unit name inside the sharepoint site document library
        /// </summary>
        public bool? UseBusinessUnitNameForSharePointLibrary { get; set; }
    }
}
