/*
 * Applies pending database update scripts and runs a one-off logout for installs whose stored
 * version is below 1.1.0. CheckApplicationUpdates compares the built-in update list with the
 * updates already recorded in the update store. The remaining updates run in Order only when the
 * running app version is newer than the stored version. Otherwise they are only recorded as
 * applied. Each script runs against either the SEM database or the document database, depending on
 * its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.Platform;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.SharePoint.Platform;
using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.SEM.Synchronization.Versioning;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Comparers;
using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;

namespace Talnerex.TradeCensus.Mobile.Services
{
    public class AppUpdateService : IAppUpdateService
    {
        private readonly ISynchronizationPlatform _platform;
        private readonly IDocumentPlatform _documentPlatform;
        private readonly ISynchronizationContext _synchronizationContext;
        private readonly IDocumentContext _documentContext;
        private readonly IVersioningService _versioningService;
        private readonly IDbUpdateDataStore _dbUpdateDataStore;
        private readonly ILogger _logger;

        private readonly IAuthenticationService _authenticationService;

        public AppUpdateService(ISynchronizationPlatform platform,
            IDocumentPlatform documentPlatform,
            ISynchronizationContext synchronizationContext,
            IDocumentContext documentContext,
            IVersioningService versioningService,
            IDbUpdateDataStore dbUpdateDataStore,
            ILogger logger,
            IAuthenticationService authenticationService)
        {
            _platform = platform;
            _documentPlatform = documentPlatform;
            _synchronizationContext = synchronizationContext;
            _documentContext = documentContext;
            _versioningService = versioningService;
            _dbUpdateDataStore = dbUpdateDataStore;
            _logger = logger;
            _authenticationService = authenticationService;
        }

        public async Task CheckApplicationUpdates()
        {
            // An empty built-in list returns before the update store is touched.
            var updates = DbUpdateList.GetDbUpdates();

            if (!updates.Any())
            {
                return;
            }

            // The store must be initialized before it is read in GetUnprocessedDbUpdates.
            await _dbUpdateDataStore.InitializeAsync();

            var unprocessedUpdates = await GetUnprocessedDbUpdates(updates);

            if (!unprocessedUpdates.Any())
            {
                return;
            }

            var version = await _versioningService.GetVersionAsync();

            // new Version throws if either string is not a valid dotted version.
            if (!string.IsNullOrEmpty(version))
            {
                var dbAppVersion = new Version(version);
                var actualVersion = new Version(_platform.Version);
                // Example: stored "1.0.5" and running "1.1.0" run the scripts. Equal versions fall
                // through and only record them.
                if (actualVersion > dbAppVersion)
                {
                    // Order decides the sequence, so scripts that depend on earlier ones must have
                    // a higher Order.
                    foreach (var unprocessedUpdate in unprocessedUpdates.OrderBy(u => u.Order))
                    {
                        await PerformUpdate(unprocessedUpdate);
                    }
                    // Return here so the bulk insert below does not record the updates a second
                    // time.
                    return;
                }
            }

            // This path is reached when there is no stored version or the app is not newer. The
            // updates are marked as applied without any of their queries running.
            await _dbUpdateDataStore.InsertAll(unprocessedUpdates);
        }

        public async Task ForcedLogout()
        {
            _logger.WriteInformation("Checking forced Logout");

            var version = await _versioningService.GetVersionAsync();

            if (!string.IsNullOrEmpty(version))
            {
                var dbAppVersion = new Version(version);
                _logger.WriteInformation($"Logout version {dbAppVersion}");
                // Only a stored version below 1.1.0 triggers it. An empty version does nothing.
                if (dbAppVersion < new Version(1, 1, 0))
                {
                    _logger.WriteInformation($"Old version then 1.1.0 detected, forcing logout");
                    await _authenticationService.LogoutOldAdalAsync();
                    _logger.WriteInformation("Forced Logout completed");
                }
            }


        }


        /// <summary>
        /// Any type other than SemDb goes to the document database connection.
        /// </summary>
        private async Task PerformUpdate(DbUpdate update)
        {
            try
            {
                if (update.UpdateType == DbUpdateType.SemDb)
                {
                    await _platform.DatabaseConnection.ExecuteAsync(update.UpdateQuery);
                }
                else
                {
                    await _documentPlatform.DatabaseConnection.ExecuteAsync(update.UpdateQuery);
                }
                // The update is recorded only after its query succeeds.
                await _dbUpdateDataStore.Insert(update);
            }
            catch (Exception e)
            {
                // A failed update is logged and left unrecorded, so it counts as unprocessed on
                // the next check.
                _logger.WriteError(e);
            }

        }

        private async Task<List<DbUpdate>> GetUnprocessedDbUpdates(List<DbUpdate> allUpdates)
        {
            var appliedUpdates = await _dbUpdateDataStore.GetAll();

            // Matching uses DbUpdateComparer, and Except also drops duplicates within allUpdates.
            return allUpdates.Except(appliedUpdates, new DbUpdateComparer()).ToList();
        }
    }
}
