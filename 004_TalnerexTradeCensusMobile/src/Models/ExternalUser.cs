using System;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Models.Interfaces;
using Talnerex.SEM.Synchronization;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model
    /// Represents an external field survey enumerator
    /// </summary>
    public sealed class ExternalUser : TrackableEntity, IEntity, IUser
    {
        /// <summary>
        /// Enumerator Id of the user
        /// </summary>
        public string EnumeratorId { get; set; }

        /// <summary>
        /// User first and last name (auto generated)
        /// </summary>
        [SQLite.Ignore]
        public string FullName => FirstName + " " + LastName;

        /// <summary>
        /// First name of the user
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Last name of the user
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Id of the user's manager
        /// </summary>
        public Guid? ManagerId { get; set; }

        /// <summary>
        /// Refference to the territory that this user belongs to
        /// </summary>
        public Guid? TradeCensusTerritoryId { get; set; }

        /// <summary>
        /// Refference to the external user's accomplishment
        /// </summary>
        public Guid? AccomplishmentId { get; set; }

        /// <summary>
        /// Type of user - external 
        /// </summary>
        public EnumeratorType Type => EnumeratorType.External;

        /// <summary>
        /// Role of an external user in the trade census process
        /// </summary>
        public int? TradeCensusRole { get; set; }
    }
}
