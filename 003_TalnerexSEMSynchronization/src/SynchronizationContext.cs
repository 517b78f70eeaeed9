/*
 * Connects a local device database to a remote organization and keeps the two in step. Entity
 * changes are written locally and/or queued as operations in `IOperationQueue`, and registered
 * jobs later push and pull data during `SynchronizeAsync`. A synchronization run follows a fixed
 * order: upgrade detection, user detail refresh, forced-sync handling, job execution, sync log and
 * error upload, and finally recording the sync time and version. User details, the last sync time
 * and the version live in the local database and the platform configuration service, and they
 * decide which `InitializeAsync` status is returned. Job failures are collected rather than
 * stopping the run, stored as sync errors, and rethrown together at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Discovery;
using Talnerex.SEM.Synchronization.EventArgs;
using Talnerex.SEM.Synchronization.Exceptions;
using Talnerex.SEM.Synchronization.Extensions;
using Talnerex.SEM.Synchronization.Jobs;
using Talnerex.SEM.Synchronization.OData;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.SEM.Synchronization.Resources;
using Talnerex.SEM.Synchronization.Users;
using Talnerex.SEM.Synchronization.Versioning;
using CrmPrivilegeException = Talnerex.SEM.Synchronization.Exceptions.CrmPrivilegeException;

namespace Talnerex.SEM.Synchronization
{
    /// <summary>
    /// Must be initialized with an organization (second `InitializeAsync` overload) before
    /// synchronizing, because several steps read the `UserId` and `OrganizationWebApiUri`
    /// configuration keys that overload writes.
    /// </summary>
    public sealed class SynchronizationContext : ISynchronizationContext
    {
        /// <summary>
        /// Source of the database connection, configuration service, logger and running version
        /// used throughout; it is never null after construction.
        /// </summary>
        private readonly ISynchronizationPlatform platform;
        /// <summary>
        /// Queue of pending Create, Update, Delete and Action operations that the online methods
        /// append to and jobs later drain.
        /// </summary>
        private readonly IOperationQueue operationQueue;
        /// <summary>
        /// Set at the start of each `SynchronizeAsync` call and exposed through
        /// `SilentDuplicateExceptionHandling`, so it holds the value passed to the most recent run.
        /// </summary>
        private bool _silentDuplicateExceptionHandling = false;
        /// <summary>
        /// Cached user of the current session, filled from the database by `InitializeAsync` or
        /// from the server by `SynchronizeUserDetailsAsync`; `GetCurrentUser` returns it as is,
        /// including null.
        /// </summary>
        private UserDetails userDetails;
        /// <summary>
        /// Client used directly by `SendSyncLogAsync` and `StoreAndSendSyncErrorsAsync`; it is
        /// reassigned every time the `ODataClient` property is read.
        /// </summary>
        private IODataClient odataClient;

        /// <summary>
        /// True until a synchronization run has completed far enough to write the
        /// `LastSynchronized` key, which happens after the jobs and sync log upload in
        /// `SynchronizeAsync`.
        /// </summary>
        public bool IsInitialSync 
        {
            get
            {
                return !this.platform.ConfigurationService.HasConfiguration("LastSynchronized");
            }
        }

        public bool SilentDuplicateExceptionHandling
        {
            get
            {
                return this._silentDuplicateExceptionHandling;
            }
        }

        /// <summary>
        /// Regional discovery endpoints queried one after another by `GetOrganizationsAsync`;
        /// results from all of them are merged.
        /// </summary>
        private IList<string> discoveryUris = new List<string>
            {
                "https://disco.crm.dynamics.com/api/discovery/v8.0/",
                "https://disco.crm2.dynamics.com/api/discovery/v8.0/",
                "https://disco.crm4.dynamics.com/api/discovery/v8.0/",
                "https://disco.crm5.dynamics.com/api/discovery/v8.0/",
                "https://disco.crm6.dynamics.com/api/discovery/v8.0/",
                "https://disco.crm7.dynamics.com/api/discovery/v8.0/",
                "https://disco.crm9.dynamics.com/api/discovery/v8.0/"
            };
        /// <summary>
        /// Jobs run in list order by `SynchronizeAsync`; callers register work by adding to this
        /// list through the `Jobs` property.
        /// </summary>
        private IList<IJob> jobs = new List<IJob>();

        /// <summary>
        /// Creates an operation queue over the platform's database and registers the OData mappings
        /// for `SyncLog` and `SyncError`; all four upgrade and force-sync switches start enabled.
        /// </summary>
        public SynchronizationContext(ISynchronizationPlatform platform)
        {
            if (platform == null)
            {
                throw new ArgumentNullException("platform");
            }

            this.platform = platform;
            // The queue shares the platform database connection, so queued operations persist
            // alongside local entities.
            this.operationQueue = new OperationQueue(platform.DatabaseConnection);
            this.UpgradeDetectionEnabled = true;
            this.CleanDatabaseOnUpgrade = true;
            this.ForceSyncEnabled = true;
            this.CleanDatabaseOnForceSyncEnabled = true;

            this.RegisterTypes();
        }

        /// <summary>
        /// Chains to the public constructor first, so types are registered and a default queue is
        /// created, then replaces the queue and client with the supplied ones.
        /// </summary>
        internal SynchronizationContext(ISynchronizationPlatform platform, IOperationQueue queue, IODataClient odataClient)
            : this(platform)
        {
            this.operationQueue = queue;
            this.odataClient = odataClient;
            this.UpgradeDetectionEnabled = true;
            this.CleanDatabaseOnUpgrade = true;
            this.ForceSyncEnabled = true;
            this.CleanDatabaseOnForceSyncEnabled = true;
        }

        /// <summary>
        /// Raised after a server-requested forced sync has cleaned the database (if enabled) and
        /// the server flag has been cleared.
        /// </summary>
        public event EventHandler ForcedSynced;

        /// <summary>
        /// Raised during upgrade detection with the previously stored version (null when none was
        /// stored) and the running platform version.
        /// </summary>
        public event EventHandler<ApplicationUpgradeEventArgs> ApplicationUpgrade;

        /// <summary>
        /// When false, `SynchronizeAsync` skips the version comparison entirely, so no clean and no
        /// `ApplicationUpgrade` event occur.
        /// </summary>
        public bool UpgradeDetectionEnabled { get; set; }

        /// <summary>
        /// Controls both whether the database is cleaned on upgrade and whether a later forced-sync
        /// clean in the same run is skipped.
        /// </summary>
        public bool CleanDatabaseOnUpgrade { get; set; }

        /// <summary>
        /// When false, the `ForceSync` value in the user details is ignored and the server flag is
        /// not cleared.
        /// </summary>
        public bool ForceSyncEnabled { get; set; }

        /// <summary>
        /// Only affects the local clean; the server flag is still reset and `ForcedSynced` still
        /// raised when this is false.
        /// </summary>
        public bool CleanDatabaseOnForceSyncEnabled { get; set; }

        public ISynchronizationPlatform Platform
        {
            get
            {
                return this.platform;
            }
        }

        public IOperationQueue OperationQueue
        {
            get
            {
                return this.operationQueue;
            }
        }

        public IODataClient ODataClient
        {
            get
            {
                // Requires the second `InitializeAsync` overload to have stored the Web API
                // address; without it an `InvalidOperationException` is thrown.
                var uri = this.platform.ConfigurationService.GetConfiguration("OrganizationWebApiUri") as string;
                if (uri == null)
                {
                    throw new InvalidOperationException();
                }

                // A new client is built on every read and stored in the field, replacing any
                // client given to the internal constructor, so the direct field reads elsewhere
                // see the client from the latest property access.
                this.odataClient = new ODataClient(new Uri(uri), this.platform);

                return this.odataClient;
            }
        }

        /// <summary>
        /// Returns a fresh instance on each access; the stored version itself lives in the
        /// platform, not in this object.
        /// </summary>
        public IVersioningService VersioningService
        {
            get
            {
                return new VersioningService(this.platform);
            }
        }

        public IList<IJob> Jobs
        {
            get
            {
                return this.jobs;
            }
        }

        /// <summary>
        /// Resolves startup state from local data only, without contacting the server apart from
        /// what the queue's own initialization does.
        /// </summary>
        public async Task<SynchronizationStatus> InitializeAsync()
        {
            try
            {
                await this.operationQueue.InitializeAsync();

                this.userDetails = await this.GetUserDetailsAsync();

                // No user details table or row means no organization has been chosen yet, so the
                // caller must run the organization overload.
                if (this.userDetails == null)
                {
                    return SynchronizationStatus.OrganizationRequired;
                }

                // A user exists but `LastSynchronized` was never written, so a full
                // synchronization is still needed before data can be used.
                if (this.IsInitialSync)
                {
                    return SynchronizationStatus.SynchronizationRequired;
                }

                return SynchronizationStatus.Initialized;
            }
            catch (CrmPrivilegeException ex)
            {
                // Privilege failures are rewrapped as an authentication exception with code 3000
                // so callers handle one exception type.
                throw new SynchronizationAuthenticationException(
                    "3000", 
                    Messages.UserUnavailable,
                    ex);
            }
        }

        /// <summary>
        /// Switches the context to a new organization, stores its addresses in configuration and
        /// downloads the user's details.
        /// </summary>
        public async Task InitializeAsync(Organization organization)
        {
            try
            {
                if (organization == null)
                {
                    throw new ArgumentNullException("organization");
                }

                await this.operationQueue.InitializeAsync();

                this.userDetails = await this.GetUserDetailsAsync();

                // An existing user from a previous organization has its user, profile and role
                // tables dropped and the cache cleared before the new organization is stored.
                if (this.userDetails != null)
                {
                    await this.Reset();
                    this.userDetails = null;
                }

                // These keys must be written before `SynchronizeUserDetailsAsync` runs, since it
                // reads `OrganizationWebApiUri` through the `ODataClient` property.
                this.platform.ConfigurationService.SetConfiguration("Organization", organization.FriendlyName);
                this.platform.ConfigurationService.SetConfiguration("OrganizationUri", organization.Url);
                this.platform.ConfigurationService.SetConfiguration("OrganizationApiUri", organization.ApiUrl);
                this.platform.ConfigurationService.SetConfiguration("OrganizationWebApiUri", organization.WebApiUrl);

                if (organization.CRMBusinessUnitId.HasValue)
                {
                    this.platform.ConfigurationService.SetConfiguration("CRMBusinessUnitId", organization.CRMBusinessUnitId.Value.ToString());
                }

                // Resolves the signed-in user against the new organization's Web API address; a
                // null result drops the user tables again and fails with code 3000.
                var userWebClient = new UserWebClient(organization.WebApiUrl, this.platform);
                var user = await userWebClient.GetUserAsync();
                if (user == null)
                {
                    await this.Reset();
                    throw new SynchronizationAuthenticationException(
                        "3000",
                        Messages.UserUnavailable);
                }

                // Stored as text; `SynchronizeUserDetailsAsync` and `SynchronizeForceSyncAsync`
                // parse it back with `Guid.TryParse`.
                this.platform.ConfigurationService.SetConfiguration("UserId", user.UserId.ToString());

                // Downloads and stores the full details, profile and roles, and throws if the
                // profile is missing or there are no roles.
                await this.SynchronizeUserDetailsAsync();
            }
            catch (CrmPrivilegeException ex)
            {
                throw new SynchronizationAuthenticationException(
                    "3000", 
                    Messages.UserUnavailable,
                    ex);
            }
        }

        /// <summary>
        /// Endpoints are queried sequentially; an exception from any discovery call is not caught
        /// here and ends the whole lookup.
        /// </summary>
        public async Task<IList<Organization>> GetOrganizationsAsync()
        {
            var organizations = new List<Organization>();

            foreach (var discoveryUri in this.discoveryUris)
            {
                var discoveryClient = new DiscoveryWebClient(discoveryUri, this.platform);
                var data = await discoveryClient.GetOrganizationsAsync();
                // Endpoints returning null contribute nothing; duplicates across endpoints are
                // kept.
                if (data != null)
                {
                    organizations.AddRange(data);
                }
            }

            return organizations;
        }

        public UserDetails GetCurrentUser()
        {
            return this.userDetails;
        }

        /// <summary>
        /// Writes only to the local database; nothing is queued, so the server never sees these
        /// entities unless queued separately.
        /// </summary>
        public async Task CreateLocalAsync(params IEntity[] entities)
        {
            if (entities == null || !entities.Any())
            {
                throw new ArgumentNullException("entities");
            }

            await this.platform.DatabaseConnection.InsertAllAsync(entities);
        }

        /// <summary>
        /// Queues one Create operation per entity without touching the local database; the queue is
        /// sent to the server by a job during synchronization.
        /// </summary>
        public async Task CreateOnlineAsync(params IEntity[] entities)
        {
            if (entities == null || !entities.Any())
            {
                throw new ArgumentNullException("entities");
            }

            foreach (var entity in entities)
            {
                await this.operationQueue.EnqueueAsync(new Operation(entity, OperationType.Create));
            }
        }

        /// <summary>
        /// Local insert happens first, so if it throws, no Create operation is queued.
        /// </summary>
        public async Task CreateAsync(params IEntity[] entities)
        {
            if (entities == null || !entities.Any())
            {
                throw new ArgumentNullException("entity");
            }

            await this.CreateLocalAsync(entities);
            await this.CreateOnlineAsync(entities);
        }

        /// <summary>
        /// An empty or null array throws; only local rows are changed.
        /// </summary>
        public async Task UpdateLocalAsync(params IEntity[] entities)
        {
            if (entities == null || !entities.Any())
            {
                throw new ArgumentNullException("entities");
            }

            await this.platform.DatabaseConnection.UpdateAllAsync(entities);
        }

        /// <summary>
        /// Queues one Update per entity; unlike the other methods an empty array passes and queues
        /// nothing.
        /// </summary>
        public async Task UpdateOnlineAsync(params IEntity[] entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            foreach (var entity in entities)
            {
                await this.operationQueue.EnqueueAsync(new Operation(entity, OperationType.Update));
            }
        }

        /// <summary>
        /// Updates local rows, then queues the same entities for the server in that order.
        /// </summary>
        public async Task UpdateAsync(params IEntity[] entities)
        {
            if (entities == null || !entities.Any())
            {
                throw new ArgumentNullException("entities");
            }

            await this.UpdateLocalAsync(entities);
            await this.UpdateOnlineAsync(entities);
        }

        /// <summary>
        /// Entities are deleted one at a time; a failure partway leaves earlier ones deleted.
        /// </summary>
        public async Task DeleteLocalAsync(params IEntity[] entities)
        {
            if (entities == null || !entities.Any())
            {
                throw new ArgumentNullException("entities");
            }

            foreach (var entity in entities)
            {
                await this.platform.DatabaseConnection.DeleteAsync(entity);
            }
        }

        /// <summary>
        /// Before queuing a Delete, every pending non-delete operation for the same entity is
        /// removed so stale creates or updates are not sent afterwards.
        /// </summary>
        public async Task DeleteOnlineAsync(params IEntity[] entities)
        {
            if (entities == null || !entities.Any())
            {
                throw new ArgumentNullException("entities");
            }

            foreach (var entity in entities)
            {
                // Operations are matched by the entity's full type name and its Id, the same
                // values an `Operation` records for its content.
                var entityType = entity.GetType().FullName;
                var pendingOperations = await this.platform.DatabaseConnection.Table<Operation>().Where(o => o.Type != OperationType.Delete &&
                                                        o.ContentType == entityType && 
                                                        o.ContentId == entity.Id).ToListAsync();

                foreach (var operation in pendingOperations)
                {
                    await this.platform.DatabaseConnection.DeleteAsync(operation);
                }

                // If a Create was still pending, the entity never reached the server, so no Delete
                // is queued. Example: pending Create and Update are both removed and nothing is
                // queued; a lone pending Update is removed and a Delete is queued.
                if (!pendingOperations.Any(o=>o.Type == OperationType.Create))
                {
                    await this.operationQueue.EnqueueAsync(new Operation(entity, OperationType.Delete));
                }
            }
        }
       
        /// <summary>
        /// Deletes locally first, then removes pending operations and queues the Delete when
        /// needed.
        /// </summary>
        public async Task DeleteAsync(params IEntity[] entities)
        {
            if (entities == null || !entities.Any())
            {
                throw new ArgumentNullException("entities");
            }

            await this.DeleteLocalAsync(entities);
            await this.DeleteOnlineAsync(entities);
        }

        /// <summary>
        /// Queues an action, sent by the UpdateJob of the next synchronization.
        /// </summary>
        public async Task ExecuteAsync(object action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            await this.operationQueue.EnqueueAsync(new Operation(action, OperationType.Action));
        }

        /// <param name="silentDuplicateExceptionHandling">If ODataDuplicateEntryException should be caught or not</param>
        /// <param name="enumeratorId">This should be set to the id of the enumerator that invokes this method</param>
        public async Task SynchronizeAsync(bool silentDuplicateExceptionHandling = false, string enumeratorId = null, bool operationOnlySync = false)
        {
            // Stored before anything else so jobs executed later in this run can read it through
            // `SilentDuplicateExceptionHandling`.
            this._silentDuplicateExceptionHandling = silentDuplicateExceptionHandling;

            var reset = false;

            // Version stored by the previous completed run; null when no version has ever been
            // stored.
            var version = await this.VersioningService.GetVersionAsync();

            // Check if the mobile synchronization application has been upgraded. And reset the database if enabled.
            if (this.UpgradeDetectionEnabled)
            {
                // On the very first run no clean or upgrade event happens even if versions differ;
                // the version is still stored at the end.
                var firstSynchronization = !this.Platform.ConfigurationService.HasConfiguration("LastSynchronized");
                // Example: `LastSynchronized` exists but no version is stored, so the database is
                // cleaned if enabled and the event reports old version null and the running
                // version as new.
                if(null == version)
                {
                    //handle version upgrade number 1 where we don't have a version set
                    if (!firstSynchronization)
                    {
                        if (this.CleanDatabaseOnUpgrade)
                        {
                            await this.Platform.DatabaseConnection.CleanAsync();
                        }


                        if (this.ApplicationUpgrade != null)
                        {

                            // Before the upgrade the version wasn't stored in the database.
                            ApplicationUpgrade(this, new ApplicationUpgradeEventArgs(null, platform.Version));
                        }

                        // Remembers whether this run already cleaned the database, so the
                        // forced-sync step below does not clean it a second time.
                        reset = this.CleanDatabaseOnUpgrade;
                    }
                }
                else if (version != platform.Version)
                {
                    // Example: stored version A differs from running version B on a non-first run,
                    // so it cleans if enabled and raises the event with (A, B).
                    if (!firstSynchronization)
                    {
                        if (this.CleanDatabaseOnUpgrade)
                        {
                            await this.Platform.DatabaseConnection.CleanAsync();
                        }

                        if (this.ApplicationUpgrade != null)
                        {
                            ApplicationUpgrade(this, new ApplicationUpgradeEventArgs(version, platform.Version));
                        }

                        reset = this.CleanDatabaseOnUpgrade;
                    }
                }
                
            }

            UserDetails userDetails;
            try
            {
                // Refreshes user, profile and roles from the server and rewrites the local user
                // tables before any job runs.
                userDetails = await this.SynchronizeUserDetailsAsync();
            }
            catch (CrmPrivilegeException ex)
            {
                throw new SynchronizationAuthenticationException("3000", Messages.UserUnavailable, ex);
            }

            if (userDetails == null)
            {
                throw new SynchronizationAuthenticationException("3000", Messages.UserUnavailable);
            }
            
            // Check if the user details specifies that local data should be cleared if enabled.
            if (this.ForceSyncEnabled)
            {
                if (userDetails.ForceSync.HasValue)
                {
                    // A forced clean is skipped when the upgrade path already reset the database
                    // in this run, to avoid cleaning twice; the server flag is still cleared.
                    if (userDetails.ForceSync.Value == true)
                    {
                        if (this.CleanDatabaseOnForceSyncEnabled && reset == false)
                        {
                            await this.Platform.DatabaseConnection.CleanAsync();
                        }

                        // Clears the server's flag so the next run does not clean again; this
                        // happens even when the local clean was skipped.
                        await this.SynchronizeForceSyncAsync();

                        if (this.ForcedSynced != null)
                        {
                            this.ForcedSynced(this, System.EventArgs.Empty);
                        }
                    }
                }
            }
                        
            IList<Exception> exceptions = new List<Exception>();

            IEnumerable<IJob> jobs;
            // With `operationOnlySync` only `UpdateJob` instances run, so queued operations are
            // sent without other jobs; job order is preserved.
            if (!operationOnlySync)
            {
                jobs = this.Jobs;
            }
            else
            {
                jobs = this.Jobs.Where(j => j is UpdateJob);
            }
                 foreach (var job in jobs){
                try
                {
                    // Each job is isolated: an exception is logged and collected, and the
                    // remaining jobs still run.
                    await job.ExecuteAsync(this);
                }
                catch (Exception ex)
                {
                    this.Platform.Logger.WriteError(ex);
                    exceptions.Add(ex);
                }
            }


            try
            {
                // The sync log is created first so its Id can be attached to every sync error from
                // this run.
                var syncLogId = await this.SendSyncLogAsync(null, exceptions != null && exceptions.Any(), enumeratorId);
                // Replaces the stored errors with this run's errors, so errors from the previous
                // run are discarded even when there are none now.
                await StoreAndSendSyncErrorsAsync(exceptions, syncLogId);
            }
            catch (CrmPrivilegeException ex)
            {
                throw new SynchronizationAuthenticationException("3000", Messages.UserUnavailable, ex);
            }

            // Written only after jobs and log upload, in invariant culture UTC; its presence is
            // what `IsInitialSync` and the upgrade check test.
            this.Platform.ConfigurationService.SetConfiguration("LastSynchronized", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));

            // Storing the running version here means the upgrade check compares against the last
            // run that got this far.
            await this.VersioningService.SetVersionAsync(platform.Version);

            // Collected job failures are rethrown together only after the sync time and version
            // are recorded.
            if (exceptions.Any())
            {
                throw new SynchronizationException(exceptions);
            }
        }

        /// <returns>The id of the created synclog</returns>
        public async Task<Guid> SendSyncLogAsync(string name = null, bool hasErrors = false, string enumeratorId = null)
        {
            // Reads the platform version at send time so the log records the version that
            // performed the sync.
            var executingVersion = this.platform.Version;

            var syncLogName = (string)null;
            if (name == null)
            {
                // A null name is built from the cached user's full name, so the current user must
                // already be loaded.
                syncLogName = string.Format(Messages.SyncLogName, this.GetCurrentUser().FullName);
            }
            else
            {
                syncLogName = name;
            }

            // Example: name "Nightly" with `enumeratorId` "7" becomes "Nightly (7)"; a null or
            // empty id leaves the name unchanged.
            if(!string.IsNullOrEmpty(enumeratorId))
            {
                syncLogName = string.Format("{0} ({1})", syncLogName, enumeratorId);
            }

            // `FlushLog` is read here, so the logger's buffered text is attached to this log once
            // and then emptied, depending on the logger.
            var syncLog = new SyncLog
                {
                    Id = Guid.NewGuid(),
                    Name = syncLogName,
                    SyncTime = DateTime.UtcNow,
                    SemVersionNumber = executingVersion,
                    HasErrors = hasErrors,
                    LogDetails = this.platform.Logger.FlushLog()
                };

            try
            {
                var operation = new ODataCreateEntity(syncLog);
                // Uses the client field directly; in `SynchronizeAsync` it has already been
                // assigned through `SynchronizeUserDetailsAsync`'s read of the `ODataClient`
                // property.
                await this.odataClient.ExecuteAsync(operation);
            }
            catch (CrmDuplicateException)
            {
                // If we receieve a duplicate exception, there is no need for queuing this operation.
            }
            catch (Exception e)
            {
                // Any other failure queues the log as a Create operation so a later
                // synchronization can send it.
                await this.CreateOnlineAsync(syncLog);
            }

            // The generated Id is returned whether the log was sent, queued or rejected as a
            // duplicate.
            return syncLog.Id;
        }

        /// <summary>
        /// Gets the errors from the previous synchronization iteration.
        /// </summary>
        /// <returns>The sync errors.</returns>
        public async Task<IList<SyncError>> GetSyncErrorsAsync()
        {
            // The table only exists after a synchronization has stored errors; before that an
            // empty list is returned.
            var tableExists = await this.platform.DatabaseConnection.TableExistsAsync<SyncError>();
            if (tableExists)
            {
                var syncErrors = await this.platform.DatabaseConnection.Table<SyncError>().ToListAsync();

                foreach (var syncError in syncErrors)
                {
                    // Errors with an empty operation id are returned without a failed operation
                    // attached.
                    if (syncError.FailedOperationId != Guid.Empty)
                    {
                        var operation = await this.platform.DatabaseConnection.FindAsync<Operation>(syncError.FailedOperationId);
                        if (operation != null)
                        {
                            // The queued operation's stored content must be deserialized before
                            // its entity can be used by callers.
                            await operation.DeserializeEntityAsync();
                            syncError.FailedOperation = operation;
                        }
                    }
                }

                return syncErrors;
            }
            else
            {
                return new List<SyncError>();
            }
        }

        /// <summary>
        /// Deletes an SyncError removed for the db
        /// </summary>
        public async Task DeleteSyncErrorAsync(SyncError error)
        {
            // Removes the error together with its failed operation and that operation's local
            // entity.
            if (error == null)
            {
                throw new ArgumentNullException("error");
            }

            // When the operation is missing, only the error row is deleted.
            var operation = await this.platform.DatabaseConnection.FindAsync<Operation>(error.FailedOperationId);
            if (operation != null)
            {
                await operation.DeserializeEntityAsync();
                // The local entity is deleted first, then the operation is removed from the queue
                // so it is no longer retried.
                await this.platform.DatabaseConnection.DeleteAsync(operation.Entity);
                await this.OperationQueue.DeleteOperationAsync(operation);
            }

            await this.platform.DatabaseConnection.DeleteAsync(error);
        }

        /// <summary>
        /// Inserts new rows or replaces existing ones by key, locally only; nothing is queued for
        /// the server.
        /// </summary>
        public async Task CreateOrUpdateLocalAsync(params IEntity[] entities)
        {
            if (entities == null || !entities.Any())
            {
                throw new ArgumentNullException("entities");
            }

            await this.platform.DatabaseConnection.InsertOrReplaceAllAsync(entities);
        }

        /// <summary>
        /// Maps `SyncLog` and `SyncError` properties to server attribute names so the OData client
        /// can serialize them.
        /// </summary>
        private void RegisterTypes()
        {
            Mapper.RegisterType<SyncLog>(new Mapping
            {
                Collection = "hsem_synclogs",
                Attributes = new Dictionary<string, string>
                {
                    { "Id", "hsem_synclogid" },
                    { "Name", "hsem_name" },
                    { "LogDetails", "hsem_logdetails" },
                    { "HasErrors", "hsem_errors" },
                    { "SemVersionNumber", "hsem_versionnumber"},
                    { "SyncTime", "hsem_lastsynctime" }
                }
            });

            // `SyncErrorId` is not mapped as an attribute; each error is linked to its sync log
            // through the `SyncLogId` association.
            Mapper.RegisterType<SyncError>(new Mapping
            {
                Collection = "hsem_syncerrors",
                Attributes = new Dictionary<string, string>
                {
                    { "Name", "hsem_name" },
                    { "Date", "hsem_date" },
                    { "Code", "hsem_code" },
                    { "Description", "hsem_description" },
                    { "Resolution", "hsem_resolution" },
                    { "StackTrace", "hsem_stacktrace" }
                },
                Associations = new List<Tuple<string, string, Type>>
                {
                    new Tuple<string, string, Type>("SyncLogId", "hsem_synclogid", typeof(SyncLog))
                }
            });
        }

        /// <summary>
        /// Drops the three user tables, leaving configuration keys untouched.
        /// </summary>
        private async Task Reset()
        {
            await this.platform.DatabaseConnection.DropTableAsync<UserDetails>();
            await this.platform.DatabaseConnection.DropTableAsync<UserProfile>();
            await this.platform.DatabaseConnection.DropTableAsync<UserRole>();
        }

        /// <summary>
        /// Each user table is dropped and recreated so only the given user's data remains. The
        /// caller must supply a non-null profile and roles, which `SynchronizeUserDetailsAsync`
        /// checks.
        /// </summary>
        private async Task SetUserDetailsAsync(UserDetails userDetails)
        {
            var tableExists = await this.platform.DatabaseConnection.TableExistsAsync<UserDetails>();
            if (tableExists)
            {
                await this.platform.DatabaseConnection.DropTableAsync<UserDetails>();
            }

            await this.platform.DatabaseConnection.CreateTableAsync<UserDetails>();

            var userRolesTableExists = await this.platform.DatabaseConnection.TableExistsAsync<UserRole>();
            if (userRolesTableExists)
            {
                await this.platform.DatabaseConnection.DropTableAsync<UserRole>();
            }

            await this.platform.DatabaseConnection.CreateTableAsync<UserRole>();

            var userProfilesTableExists = await this.platform.DatabaseConnection.TableExistsAsync<UserProfile>();
            if (userProfilesTableExists)
            {
                await this.platform.DatabaseConnection.DropTableAsync<UserProfile>();
            }

            await this.platform.DatabaseConnection.CreateTableAsync<UserProfile>();

            // Insert the user details in the database.
            await this.platform.DatabaseConnection.InsertAsync(userDetails);
            // Profile and roles go into their own tables; `GetUserDetailsAsync` reattaches them by
            // reading the whole tables.
            await this.platform.DatabaseConnection.InsertAsync(userDetails.Profile);
            await this.platform.DatabaseConnection.InsertAllAsync(userDetails.Roles);
        }

        /// <summary>
        /// Fetches the details of the configured user from the server, validates them, and replaces
        /// the local copy.
        /// </summary>
        private async Task<UserDetails> SynchronizeUserDetailsAsync()
        {
            Guid userId;
            // A missing or unparsable `UserId` fails with code 3000 before any network call.
            if (!Guid.TryParse(this.platform.ConfigurationService.GetConfiguration("UserId") as string, out userId))
            {
                throw new SynchronizationAuthenticationException("3000", Messages.UserUnavailable);
            }

            // Reading `ODataClient` here also refreshes the client field used later for sync log
            // and error uploads.
            var userWebClient = new UserWebClient(this.ODataClient, this.platform);
            this.userDetails = await userWebClient.GetUserDetailsAsync(userId);
            if (this.userDetails == null)
            {
                throw new SynchronizationAuthenticationException("3000", Messages.UserUnavailable);
            }

            // A user without a profile uses code 3000 with the profile message; a user with no
            // roles uses code 3001.
            if (this.userDetails.Profile == null)
            {
                throw new SynchronizationAuthenticationException("3000", Messages.ProfileUnavailable);
            }

            if (!this.userDetails.Roles.Any())
            {
                throw new SynchronizationAuthenticationException("3001", Messages.ProfileUnavailable);
            }

            // Local tables are written only after all checks pass, so a failed check leaves the
            // previous local user data in place.
            await this.SetUserDetailsAsync(this.userDetails);

            return this.userDetails;
        }

        /// <summary>
        /// Clears the server-side force-sync flag for the configured user; an unparsable `UserId`
        /// raises `InvalidOperationException`.
        /// </summary>
        private async Task SynchronizeForceSyncAsync()
        {
            Guid userId;
            if (!Guid.TryParse(this.platform.ConfigurationService.GetConfiguration("UserId") as string, out userId))
            {
                throw new InvalidOperationException();
            }

            var userWebClient = new UserWebClient(this.ODataClient, this.platform);

            await userWebClient.SetForceSyncAsync(userId, false);
        }

        /// <summary>
        /// Loads the user's details from local tables only, returning null when either the table or
        /// its first row is missing.
        /// </summary>
        private async Task<UserDetails> GetUserDetailsAsync()
        {
            var tableExists = await this.platform.DatabaseConnection.TableExistsAsync<UserDetails>();
            if (!tableExists)
            {
                this.Platform.Logger.WriteInformation("UserDetails table doesn't exist");
                return null;
            }

            // Only the first row is used; `SetUserDetailsAsync` keeps the table to a single user.
            var details = await this.platform.DatabaseConnection.Table<UserDetails>().FirstOrDefaultAsync();
            if (details == null)
            {
                this.Platform.Logger.WriteInformation("No UserDetails in UserDetails table");
                return null;
            }

            // Roles and profile are attached only when their tables exist; otherwise the
            // properties keep whatever the loaded row holds.
            var rolesTableExists = await this.platform.DatabaseConnection.TableExistsAsync<UserRole>();
            if (rolesTableExists)
            {
                details.Roles = await this.platform.DatabaseConnection.Table<UserRole>().ToListAsync();
            }

            var profilesTableExists = await this.platform.DatabaseConnection.TableExistsAsync<UserProfile>();
            if (profilesTableExists)
            {
                details.Profile = await this.platform.DatabaseConnection.Table<UserProfile>().FirstOrDefaultAsync();
            }
            this.Platform.Logger.WriteInformation(string.Format("Returning user details for {0}", details.FullName));

            return details;
        }

        /// <summary>
        /// Converts this run's exceptions to errors, replaces the local error table, then sends
        /// each error individually.
        /// </summary>
        private async Task StoreAndSendSyncErrorsAsync(IList<Exception> exceptions, Guid syncLogId)
        {
            var syncErrors = GetSyncErrorsFromExceptions(exceptions, syncLogId);

            // The SyncError table gets drop after a sync iteration. But before a new is created.
            var tableExists = await this.platform.DatabaseConnection.TableExistsAsync<SyncError>();
            if (tableExists)
            {
                await this.platform.DatabaseConnection.DropTableAsync<SyncError>();
            }

            await this.platform.DatabaseConnection.CreateTableAsync<SyncError>();
            // Errors are stored locally before upload, so `GetSyncErrorsAsync` shows them even if
            // sending fails.
            await this.platform.DatabaseConnection.InsertAllAsync(syncErrors);

            // Each error is sent on its own; a duplicate is ignored and any other failure queues
            // that error as a Create operation.
            foreach (var syncError in syncErrors)
            {
                try
                {
                    var operation = new ODataCreateEntity(syncError);
                    await this.odataClient.ExecuteAsync(operation);
                }
                catch (CrmDuplicateException)
                {
                    // If we receieve a duplicate exception, there is no need for queuing this operation.
                }
                catch (Exception ex)
                {
                    await this.CreateOnlineAsync(syncError);
                }
            }
        }

        /// <summary>
        /// Flattens one level of `AggregateException`: plain exceptions come first, then each
        /// aggregate's inner exceptions. Example: [network error N, aggregate {C1, C2}] gives
        /// errors for N, C1 and C2.
        /// </summary>
        private IList<SyncError> GetSyncErrorsFromExceptions(IList<Exception> exceptions, Guid syncLogId)
        {
            var syncErrors = new List<SyncError>();

            // `Union` drops repeated entries by reference; an aggregate nested inside an aggregate
            // is not unwrapped further and falls to the generic branch.
            foreach (var exception in exceptions.Where(e => !(e is AggregateException)).Union(
                                             exceptions.Where(e => e is AggregateException).Cast<AggregateException>().SelectMany(ae => ae.InnerExceptions)))
            {
                SyncError syncError;

                // The first matching type wins, and each branch selects the `SyncError`
                // constructor for that exception type; anything else uses the general constructor.
                if (exception is CrmException)
                {
                    syncError = new SyncError((CrmException)exception, syncLogId);
                }
                else if (exception is NetworkException)
                {
                    syncError = new SyncError((NetworkException)exception, syncLogId);
                }
                else if (exception is SynchronizationAuthenticationException)
                {
                    syncError = new SyncError((SynchronizationAuthenticationException)exception, syncLogId);
                }
                else
                {
                    syncError = new SyncError(exception, syncLogId);
                }

                syncErrors.Add(syncError);
            }

            return syncErrors;
        }
    }
}
