/*
 * Reads Prospect rows from the local database reached through the synchronization platform. It can
 * return all rows, the rows with a given status code, a single row by Id, or only whether the
 * table holds any row at all. Every method is a read-only query, and the constructor rejects a
 * null platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;

namespace Talnerex.TradeCensus.Mobile.DataStores
{
    /// <summary>
    /// Data store for Prospect
    /// </summary>

    public class ProspectDataStore : IProspectDataStore
    {
        private readonly ISynchronizationPlatform _platform;
        public ProspectDataStore(ISynchronizationPlatform platform)
        {
            if (platform == null)
                throw new ArgumentNullException(nameof(platform));
            this._platform = platform;
        }

        public async Task<IList<Prospect>> RetrieveProspectsByState(Models.Enums.Prospect.StatusCode status)
        {
            // Only rows whose StatusCode equals the given status are returned, and an empty list
            // comes back when none match.
            var sqliteData = await _platform.DatabaseConnection.Table<Prospect>().Where(p => p.StatusCode == status).ToListAsync();
            return sqliteData;
        }

        public async Task<IList<Prospect>> RetrieveAllProspects()
        {
            var sqliteData = await _platform.DatabaseConnection.Table<Prospect>().ToListAsync();
            return sqliteData;
        }

        public async Task<Prospect> RetrieveProspectsById(Guid id)
        {
            // Returns null when no prospect has this Id.
            var result = await _platform.DatabaseConnection.Table<Prospect>().Where(p => p.Id == id).FirstOrDefaultAsync();
            return result;
        }

        public async Task<bool> HasAnyProspects()
        {
            // Counts every row regardless of status, so a table holding prospects of only one
            // status still reports true.
            return await _platform.DatabaseConnection.Table<Prospect>().CountAsync() > 0;
        }
    }
}
