/*
 * Provides SemPlatform, the synchronization platform used by the test classes. It keeps its SQLite
 * file in a new temp folder, its configuration in a dictionary, and its access token as a plain
 * string. The queue tests use it to queue entities through the context's online create, update,
 * action and delete calls. They then dequeue the entities to check the order, hand-out once,
 * failure and reset, a delete cancelling a pending create, and a clean-up job that spares rows
 * with queued changes. Each test disposes its platform, which closes the connection and removes
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Talnerex.SEM.Platform;
using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.Exceptions;
using Talnerex.SEM.Synchronization.Jobs;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.SEM.Synchronization.Users;
using Xunit;

namespace TradeCensus.Tests
{
    /// <summary>
    /// A synchronization platform over a real SQLite file in a temp folder; its token is the given
    /// account (the Servers' token format), or one named after the resource's host.
    /// </summary>
    internal sealed class SemPlatform : ISynchronizationPlatform, Talnerex.SEM.SharePoint.Platform.IDocumentPlatform, IConfigurationService, IAuthenticationService, IDisposable
    {
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens) gives each platform a folder that no
        /// other test uses.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sem-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Backs the configuration service. A key that is missing reads as null, and Clear empties
        /// everything.
        /// </summary>
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        /// <summary>
        /// When set, this is returned as the token for every resource. When null, the token is
        /// "token-for-" plus the resource host; for example, a resource on
        /// org.api.crm4.dynamics.com gives "token-for-org.api.crm4.dynamics.com".
        /// </summary>
        private readonly string account;

        public SemPlatform(string account = null)
        {
            this.account = account;
            // The folder must exist before the connection opens its database file inside it.
            Directory.CreateDirectory(folder);
            DatabaseConnection = new SQLiteAsyncConnection(Path.Combine(folder, "sem.db3"));
        }

        public SQLiteAsyncConnection DatabaseConnection { get; }
        public IAuthenticationService AuthenticationService => this;
        /// <summary>
        /// ServersSyncTests casts this to Logger so that it can subscribe to InformationLogged.
        /// </summary>
        public ILogger Logger { get; } = new Logger();
        public IConfigurationService ConfigurationService => this;
        public string Version => "1.0";
        /// <summary>
        /// Clear, reset and export report false and leave the database untouched.
        /// </summary>
        public Task<bool> ClearAsync() => Task.FromResult(false);
        public Task<bool> ResetAsync() => Task.FromResult(false);
        public Task<bool> ExportAsync(bool applicationUpgradeExport = false) => Task.FromResult(false);
        public bool HasConfiguration(string key) => settings.ContainsKey(key);
        public object GetConfiguration(string key) => settings.TryGetValue(key, out var v) ? v : null;
        public void SetConfiguration(string key, string value) => settings[key] = value;
        public void Clear() => settings.Clear();
        public Task<string> GetAccessTokenAsync(Uri resource) => Task.FromResult(account ?? "token-for-" + resource.Host);
        public Task LogoutAsync() => Task.CompletedTask;
        public Task LogoutOldAdalAsync() => Task.CompletedTask;

        public void Dispose()
        {
            // The connection is closed first so that the database file is no longer held open when
            // the folder and its contents are deleted.
            DatabaseConnection.CloseAsync().Wait();
            Directory.Delete(folder, true);
        }
    }

    [Collection("Sem")]
    public class SemQueueTests
    {
        [Fact]
        public async Task QueueHandsOutInOrderOnceAndRequeuesFailed()
        {
            using (var platform = new SemPlatform())
            {
                var context = new SynchronizationContext(platform);
                await context.OperationQueue.InitializeAsync();
                var logs = new[] { new SyncLog { Name = "a" }, new SyncLog { Name = "b" }, new SyncLog { Name = "c" } };
                // Create, update and action (ExecuteAsync) are queued in that order, and the
                // dequeues below expect that same order.
                await context.CreateOnlineAsync(logs[0]);
                await context.UpdateOnlineAsync(logs[1]);
                await context.ExecuteAsync(logs[2]);

                var first = await context.OperationQueue.DequeueAsync();
                Assert.Equal(OperationType.Create, first.Type);
                Assert.Equal("a", ((SyncLog)first.Entity).Name);
                Assert.Equal(logs[0].Id, ((SyncLog)first.Entity).Id);
                // A failed operation is not handed out again during the same run, so the next
                // dequeue gives "b".
                await context.OperationQueue.FailOperationAsync(first, new NetworkException(new System.Net.WebException()));

                Assert.Equal("b", ((SyncLog)(await context.OperationQueue.DequeueAsync()).Entity).Name);
                var third = await context.OperationQueue.DequeueAsync();
                // ExecuteAsync is queued as an Action operation.
                Assert.Equal(OperationType.Action, third.Type);
                // Every operation has now been handed out once, so the queue reports null even
                // though one failed and two were never deleted.
                Assert.Null(await context.OperationQueue.DequeueAsync());

                // A new run queues the failed and the interrupted operations again, in their order.
                await context.OperationQueue.ResetOperationStatussesAsync();
                var again = await context.OperationQueue.DequeueAsync();
                // The reset hands out the failed operation first again and records the full name
                // of its exception type.
                Assert.Equal(first.Id, again.Id);
                Assert.Equal(typeof(NetworkException).ToString(), again.ExceptionType);
                // Only a delete removes an operation for good. The dequeued but undeleted "b" and
                // "c" come back after the reset.
                await context.OperationQueue.DeleteOperationAsync(again);
                Assert.Equal("b", ((SyncLog)(await context.OperationQueue.DequeueAsync()).Entity).Name);
                Assert.Equal("c", ((SyncLog)(await context.OperationQueue.DequeueAsync()).Entity).Name);
                Assert.Null(await context.OperationQueue.DequeueAsync());
                // The two operations still queued for SyncLog are "b" and "c". The deleted one no
                // longer counts.
                Assert.Equal(2, (await context.OperationQueue.RetrieveQueuedOperationsByEntityTypeName(typeof(SyncLog).FullName)).Count);
            }
        }

        [Fact]
        public async Task DeletingAnEntityWithAPendingCreateQueuesNothing()
        {
            using (var platform = new SemPlatform())
            {
                var context = new SynchronizationContext(platform);
                await context.OperationQueue.InitializeAsync();
                var created = new SyncLog { Name = "new" };
                var known = new SyncLog { Name = "known" };
                await context.CreateOnlineAsync(created);
                await context.UpdateOnlineAsync(known);

                // The pending Create for "created" is dropped and nothing is queued for it. For
                // "known", its pending update gives way to a single Delete.
                await context.DeleteOnlineAsync(created, known);

                var left = await context.OperationQueue.DequeueAsync();
                Assert.Equal(OperationType.Delete, left.Type);
                Assert.Equal(known.Id, left.ContentId);
                Assert.Null(await context.OperationQueue.DequeueAsync());
            }
        }

        [Fact]
        public async Task CleanUpWithAnOrFilterKeepsRowsWithQueuedChanges()
        {
            using (var platform = new SemPlatform())
            {
                var context = new SynchronizationContext(platform);
                await context.OperationQueue.InitializeAsync();
                // The SyncLog table is needed here because CreateAsync and CreateLocalAsync store
                // rows locally.
                await platform.DatabaseConnection.CreateTableAsync<SyncLog>();
                // CreateAsync stores the row and queues a change. CreateLocalAsync only stores it.
                await context.CreateAsync(new SyncLog { Name = "unsent" });
                await context.CreateLocalAsync(new SyncLog { Name = "sent" });

                // The "or" filter matches both rows, but the job removes only the row that has no
                // queued operation.
                await new CleanUpJob<SyncLog> { Filter = () => "Name = 'unsent' or Name = 'sent'" }.ExecuteAsync(context);

                Assert.Equal("unsent", (await platform.DatabaseConnection.Table<SyncLog>().ToListAsync()).Single().Name);
            }
        }
    }
}
