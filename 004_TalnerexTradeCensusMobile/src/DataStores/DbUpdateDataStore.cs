/*
 * Persists DbUpdate records in the local database reached through the synchronization platform's
 * connection. InitializeAsync creates the table when it is missing and should run before the other
 * calls. Reads return every stored row, and writes go through insert-or-replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.SEM.Synchronization.Extensions;

namespace Talnerex.TradeCensus.Mobile.DataStores
{
    /// <summary>
    /// Data store used for database update
    /// </summary>
    public class DbUpdateDataStore : IDbUpdateDataStore
    {
        private readonly ISynchronizationPlatform _platform;

        public DbUpdateDataStore(ISynchronizationPlatform platform)
        {
            _platform = platform;
        }

        public async Task InitializeAsync()
        {
            var doTablesExist = await _platform.DatabaseConnection.TableExistsAsync<DbUpdate>();
            if (!doTablesExist)
            {
                await _platform.DatabaseConnection.CreateTableAsync<DbUpdate>();
            }
        }

        public async Task<IList<DbUpdate>> GetAll()
        {
            return await _platform.DatabaseConnection.Table<DbUpdate>().ToListAsync();
        }

        public async Task Insert(DbUpdate update)
        {
            // A row whose primary key already exists is replaced rather than duplicated, so
            // inserting the same update twice leaves one row; InsertAll applies the same rule to
            // each item.
            await _platform.DatabaseConnection.InsertOrReplaceAsync(update);
        }

        public async Task InsertAll(List<DbUpdate> updates)
        {
            await _platform.DatabaseConnection.InsertOrReplaceAllAsync(updates);
        }
    }
}
