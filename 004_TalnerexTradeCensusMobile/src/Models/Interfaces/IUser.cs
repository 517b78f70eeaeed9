/*
 * Describes a user as an IEntity with enumerator, manager, territory and accomplishment links,
 * plus FullName and Type, which are read-only.
 */
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using System;

namespace Talnerex.TradeCensus.Mobile.Models.Interfaces
{
    public interface IUser : IEntity
    {
        string EnumeratorId { get; set; }
        string FullName { get; }
        Guid? ManagerId { get; set; }
        Guid? TradeCensusTerritoryId { get; set; }
        Guid? AccomplishmentId { get; set; }
        EnumeratorType Type { get; }
        /// <summary>
        /// This is a nullable int, not the TradeCensusRole enum, so comparing it needs that enum's
        /// values cast to int.
        /// </summary>
        int? TradeCensusRole { get; set; }
    }
}
