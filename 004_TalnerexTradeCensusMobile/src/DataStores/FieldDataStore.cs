/*
 * Looks up a single Field row by its FieldId in the local database reached through the
 * synchronization platform, and rejects a null platform at construction.
 */
using System;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
using Talnerex.TradeCensus.Mobile.Models;

namespace Talnerex.TradeCensus.Mobile.DataStores
{
    /// <summary>
    /// Data store used for fields
    /// </summary>
    public class FieldDataStore : IFieldDataStore
    {
        private readonly ISynchronizationPlatform _platform;

        public FieldDataStore(ISynchronizationPlatform platform)
        {
            if (platform == null)
                throw new ArgumentNullException(nameof(platform));
            this._platform = platform;
        }

        public async Task<Field> GetFieldById(Guid fieldId)
        {
            // When no row matches the FieldId, FirstOrDefaultAsync yields the default, so callers
            // get null rather than an exception.
            var result = await _platform.DatabaseConnection.Table<Field>().Where(s => s.FieldId == fieldId).FirstOrDefaultAsync();
            return result;
        }
    }
}
