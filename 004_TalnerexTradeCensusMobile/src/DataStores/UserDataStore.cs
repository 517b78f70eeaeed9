/*
 * Looks up single rows for a user, the external user, a business unit or a territory through one
 * private generic helper. The helper first checks that the table exists, then returns the first
 * row matching a predicate. A missing table and a missing row both yield the default value (null
 * for these row types), so callers cannot tell the two apart.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Extensions;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
using Talnerex.TradeCensus.Mobile.Models;

namespace Talnerex.TradeCensus.Mobile.DataStores
{
    /// <summary>
    /// Data store for users, their business unit and territory
    /// </summary>
    public class UserDataStore : IUserDataStore
    {
        private readonly ISynchronizationPlatform _platform;

        public UserDataStore(ISynchronizationPlatform platform)
        {
            if (platform == null)
                throw new ArgumentNullException(nameof(platform));
            this._platform = platform;
        }

        public Task<User> GetUserByIdAsync(Guid userId)
        {
            return FirstOrDefaultAsync<User>(u => u.Id == userId);
        }

        /// <summary>
        /// The one stored external user, or null.
        /// </summary>
        public Task<ExternalUser> GetExternalUserAsync()
        {
            // The always-true predicate takes the first row the table returns; no ordering is
            // applied.
            return FirstOrDefaultAsync<ExternalUser>(u => true);
        }

        public Task<BusinessUnit> GetBusinessUnitByIdAsync(Guid id)
        {
            return FirstOrDefaultAsync<BusinessUnit>(b => b.Id == id);
        }

        public Task<TradeCensusTerritory> GetTradeCensusTerritoryByIdAsync(Guid id)
        {
            return FirstOrDefaultAsync<TradeCensusTerritory>(t => t.Id == id);
        }

        /// <summary>
        /// Null also when the table was not created yet (nothing synchronized or saved).
        /// </summary>
        private async Task<T> FirstOrDefaultAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            // The table is checked first because querying a table that was never created would
            // fail. This lets lookups run before anything has been synchronized or saved.
            if (!await _platform.DatabaseConnection.TableExistsAsync<T>())
            {
                return default(T);
            }

            // The predicate is applied in the database query, and only the first match is
            // returned.
            return await _platform.DatabaseConnection.Table<T>().Where(predicate).FirstOrDefaultAsync();
        }
    }
}
