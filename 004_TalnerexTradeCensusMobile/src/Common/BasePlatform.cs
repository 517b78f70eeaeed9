/*
 * Base class for each platform's service object. It keeps the authentication, configuration,
 * logger and analytics services given to its constructors. It lazily opens one SQLite connection
 * to the file that a derived class names in DatabasePath. Version, DatabasePath and ClearAsync
 * throw NotImplementedException here, so a derived class must override whichever of them it uses.
 * ExportAsync reports success without doing any work. CloseDatabaseConnection drops the cached
 * connection, so the next read of DatabaseConnection opens a fresh one.
 */
using System;
using System.Threading.Tasks;
using Talnerex.SEM.Platform;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.SEM.SharePoint.Platform;
using SQLite;

namespace Talnerex.TradeCensus.Mobile.Common
{
    public abstract class BasePlatform : ISynchronizationPlatform, IPlatform, IDocumentPlatform
    {
        protected readonly IAnalyticsService AnalyticsService;

        /// <summary>
        /// The lock is static, so creating a connection is serialized across all instances, even
        /// though each instance caches its own connection.
        /// </summary>
        private static readonly object SyncLock = new object();

        /// <summary>
        /// Services that a constructor does not set stay null. The parameterless and
        /// single-argument forms leave the logger, configuration and analytics services unset.
        /// </summary>
        protected BasePlatform()
        {

        }

        protected BasePlatform(IAuthenticationService authenticationService)
        {
            AuthenticationService = authenticationService;
        }

        protected BasePlatform(IAuthenticationService authenticationService, IConfigurationService configurationService,
            ILogger logger, IAnalyticsService analyticsService)
        {
            AuthenticationService = authenticationService;
            ConfigurationService = configurationService;
            Logger = logger;
            AnalyticsService = analyticsService;
        }

        private SQLiteAsyncConnection _asyncConnection;

        public IAuthenticationService AuthenticationService { get; }

        public IConfigurationService ConfigurationService { get; }

        public SQLiteAsyncConnection DatabaseConnection
        {
            get
            {
                lock (SyncLock)
                {
                    if (_asyncConnection != null)
                    {
                        return _asyncConnection;
                    }
                    _asyncConnection = new SQLiteAsyncConnection(DatabasePath);
                    return _asyncConnection;
                }
            }
        }

        public ILogger Logger { get; }

        public virtual string Version
        {
            get { throw new NotImplementedException(); }
        }

        protected virtual string DatabasePath
        {
            get { throw new NotImplementedException(); }
        }

        public virtual Task<bool> ClearAsync()
        {
            throw new NotImplementedException();
        }

        public virtual Task<bool> ExportAsync(bool applicationUpgradeExport = false)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Needs AuthenticationService, which the parameterless constructor leaves null. The logout
        /// finishes before ClearAsync runs, and the returned value is ClearAsync's result.
        /// </summary>
        public virtual async Task<bool> ResetAsync()
        {
            await AuthenticationService.LogoutAsync();
            return await ClearAsync();
        }

        /// <summary>
        /// Requires an open connection, or it throws. Closing through the connection pool drops the
        /// pooled connection, so the next DatabaseConnection access, and every other holder of a
        /// connection to this file, reopens it.
        /// </summary>
        protected void CloseDatabaseConnection()
        {
            _asyncConnection.CloseAsync().Wait();
            _asyncConnection = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
