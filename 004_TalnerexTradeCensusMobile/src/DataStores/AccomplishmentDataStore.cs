/*
 * Reads Accomplishment rows through the synchronization platform's database connection, matching
 * the logged-in user's id against either the external or the internal user id column; both queries
 * reject a missing or empty id before querying.
 */
namespace Talnerex.TradeCensus.Mobile.DataStores
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Talnerex.SEM.Synchronization.Platform;
    using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
    using Talnerex.TradeCensus.Mobile.Models;
    using SQLite;

    public class AccomplishmentDataStore : IAccomplishmentDataStore
    {
        private readonly ISynchronizationPlatform _platform;

        /// <summary>
        /// A null platform fails here, so both query methods can use _platform without checking it.
        /// </summary>
        public AccomplishmentDataStore(ISynchronizationPlatform platform)
        {
            if (platform == null)
            {
                throw new ArgumentNullException("platform");
            }

            this._platform = platform;
        }

        public async Task<IList<Accomplishment>> GetAccomplishmentsByExternalUserIdAsync(Guid? loggedInUserId)
        {
            // Guid.Empty counts as no user, so both a null and an empty id throw
            // ArgumentOutOfRangeException rather than running a query that returns nothing.
            if (!loggedInUserId.HasValue || loggedInUserId.Value == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("loggedInUserId");
            }

            return await this._platform.DatabaseConnection.Table<Accomplishment>()
                .Where(p => p.ExternalUserId != null && p.ExternalUserId == loggedInUserId)
                .ToListAsync();
        }

        public async Task<IList<Accomplishment>> GetAccomplishmentsByInternalUserIdAsync(Guid? loggedInUserId)
        {
            // Same guard as the external query; only the column compared differs.
            if (!loggedInUserId.HasValue || loggedInUserId.Value == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("loggedInUserId");
            }

            return await this._platform.DatabaseConnection.Table<Accomplishment>()
                .Where(p => p.InternalUserId != null && p.InternalUserId == loggedInUserId)
                .ToListAsync();
        }
    }
}
