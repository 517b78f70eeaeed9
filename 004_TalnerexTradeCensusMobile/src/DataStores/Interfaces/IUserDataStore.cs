/*
 * Declares asynchronous lookups that return a User, an ExternalUser, a BusinessUnit or a
 * TradeCensusTerritory. Every lookup except the ExternalUser one is keyed by a Guid.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.DataStores.Interfaces
{
    public interface IUserDataStore
    {
        Task<User> GetUserByIdAsync(Guid userId);

        Task<ExternalUser> GetExternalUserAsync();

        Task<BusinessUnit> GetBusinessUnitByIdAsync(Guid id);

        Task<TradeCensusTerritory> GetTradeCensusTerritoryByIdAsync(Guid id);
    }
}
