using System;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Models.Interfaces;
using Talnerex.SEM.Synchronization;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model
    /// Represents an internal (CRM system user) field survey enumerator
    /// </summary>
    public sealed class User : TrackableEntity, IEntity, IUser
    {
        /// <summary>
        /// Enumerator Id of the user (the domain name)
        /// </summary>
        public string EnumeratorId { get; set; }

        /// <summary>
        /// User full name
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Id of the user's manager
        /// </summary>
        public Guid? ManagerId { get; set; }

        /// <summary>
        /// Refference to the CRM territory of the user
        /// </summary>
        public Guid? TerritoryId { get; set; }

        /// <summary>
        /// Refference to the trade census territory that this user belongs to
        /// </summary>
        public Guid? TradeCensusTerritoryId { get; set; }

        /// <summary>
        /// Refference to the user's accomplishment
        /// </summary>
        public Guid? AccomplishmentId { get; set; }

        /// <summary>
        /// Gamification points of the user
        /// </summary>
        public int? Points { get; set; }

        /// <summary>
        /// Gamification level of the user
        /// </summary>
        public int? Level { get; set; }

        /// <summary>
        /// Type of user - internal
        /// </summary>
        public EnumeratorType Type => EnumeratorType.Internal;

        /// <summary>
        /// Role of an internal user in the trade census process
        /// </summary>
        public int? TradeCensusRole { get; set; }
    }
}
