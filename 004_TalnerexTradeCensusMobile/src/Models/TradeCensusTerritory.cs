using Talnerex.SEM.Synchronization;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Represents a trade census territory
    /// </summary>
    public sealed class TradeCensusTerritory : TrackableEntity
    {
        /// <summary>
        /// Name of the territory
        /// </summary>
        public string Name { get; set; }
    }
}
