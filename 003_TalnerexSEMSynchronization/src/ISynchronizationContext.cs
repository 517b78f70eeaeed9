/*
 * Contract for the synchronization entry point. It exposes the platform, operation queue, OData
 * client and job list, along with flags for upgrade and forced-sync handling. It also provides
 * asynchronous methods for organization setup, entity changes, actions, synchronization, sync logs
 * and sync errors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Discovery;
using Talnerex.SEM.Synchronization.EventArgs;
using Talnerex.SEM.Synchronization.Jobs;
using Talnerex.SEM.Synchronization.OData;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.SEM.Synchronization.Users;

namespace Talnerex.SEM.Synchronization
{
	public interface ISynchronizationContext
	{
		event EventHandler ForcedSynced;
		event EventHandler<ApplicationUpgradeEventArgs> ApplicationUpgrade;

		ISynchronizationPlatform Platform { get; }
		IOperationQueue OperationQueue { get; }
		IODataClient ODataClient { get; }
		IList<IJob> Jobs { get; }

		bool IsInitialSync { get; }
		bool UpgradeDetectionEnabled { get; set; }
		bool CleanDatabaseOnUpgrade { get; set; }
		bool ForceSyncEnabled { get; set; }
		bool CleanDatabaseOnForceSyncEnabled { get; set; }
		/// <summary>
		/// Unlike the other flags, this one has only a getter, while SynchronizeAsync takes a
		/// parameter of the same name.
		/// </summary>
		bool SilentDuplicateExceptionHandling { get; }

		/// <summary>
		/// Returns a SynchronizationStatus; the overload taking an Organization returns no status.
		/// </summary>
		Task<SynchronizationStatus> InitializeAsync();
		Task InitializeAsync(Organization organization);
		Task<IList<Organization>> GetOrganizationsAsync();

		UserDetails GetCurrentUser();

		/// <summary>
		/// Each change method takes any number of entities through params, and comes in a Local, an
		/// Online and an unsuffixed variant.
		/// </summary>
		Task CreateLocalAsync(params IEntity[] entities);
		Task CreateOnlineAsync(params IEntity[] entities);
		Task CreateAsync(params IEntity[] entities);

		Task UpdateLocalAsync(params IEntity[] entities);
		Task UpdateOnlineAsync(params IEntity[] entities);
		Task UpdateAsync(params IEntity[] entities);

		Task DeleteLocalAsync(params IEntity[] entities);
		Task DeleteOnlineAsync(params IEntity[] entities);
		Task DeleteAsync(params IEntity[] entities);

		Task ExecuteAsync(object action);

		/// <summary>
		/// All three parameters are optional, defaulting to false, null and false.
		/// </summary>
		Task SynchronizeAsync(bool silentDuplicateExceptionHandling = false, string enumeratorId = null, bool operationOnlySync = false);
		Task<Guid> SendSyncLogAsync(string name = null, bool hasErrors = false, string enumeratorId = null);
		Task<IList<SyncError>> GetSyncErrorsAsync();
		Task DeleteSyncErrorAsync(SyncError error);

		Task CreateOrUpdateLocalAsync(params IEntity[] entities);
	}
}
