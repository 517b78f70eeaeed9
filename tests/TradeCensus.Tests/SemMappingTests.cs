/*
 * Sends a sync log and its error through the JSON mapping in both directions. Both are queued by
 * one CreateOnlineAsync call and dequeued in the order they were passed. They are serialized with
 * the operation settings, as an OData create body would be. They are read back with both the query
 * settings and the operation settings. The assertions fix the mapped attribute names, the
 * association written as an @odata.bind path, the omission of null values and unmapped property
 * names, and a UTC time surviving the round trip.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.Extensions;
using Talnerex.SEM.Synchronization.Users;
using Xunit;

namespace TradeCensus.Tests
{
    [Collection("Sem")]
    public class SemMappingTests
    {
        [Fact]
        public async Task QueuedEntityIsSentAndReadBackThroughTheMapping()
        {
            using (var platform = new SemPlatform())
            {
                var context = new SynchronizationContext(platform);
                await context.OperationQueue.InitializeAsync();
                var log = new SyncLog { Name = "Log", HasErrors = true, SyncTime = new DateTime(2024, 5, 1, 13, 0, 0, DateTimeKind.Utc) };
                // The exception's message becomes the error's name. The log's Id links the error
                // to the log, and "4000" is its code.
                var error = new SyncError(new InvalidOperationException("boom"), log.Id, "4000");
                await context.CreateOnlineAsync(log, error);

                // The queue returns the entities in argument order, log first and then error.
                var queuedLog = (SyncLog)(await context.OperationQueue.DequeueAsync()).Entity;
                var queuedError = (SyncError)(await context.OperationQueue.DequeueAsync()).Entity;

                // What ODataCreateEntity sends: mapped names, the association as a bind, no defaults.
                var sent = Serialize(queuedError, s => s.SetOperationSettings());
                Assert.Equal("boom", (string)sent["hsem_name"]);
                Assert.Equal("4000", (string)sent["hsem_code"]);
                Assert.Equal($"/hsem_synclogs({log.Id})", (string)sent["hsem_synclogid@odata.bind"]);
                Assert.Null(sent["hsem_description"]);
                Assert.Null(sent["Name"]);

                var sentLog = Serialize(queuedLog, s => s.SetOperationSettings());
                // The entity's own Id is written under its mapped key attribute.
                Assert.Equal(log.Id, (Guid)sentLog["hsem_synclogid"]);

                var serializer = new JsonSerializer();
                serializer.SetQuerySettings();
                // The query settings map the server attribute names back to the properties,
                // including the key into Id.
                var read = sentLog.ToObject<SyncLog>(serializer);
                Assert.Equal(log.Id, read.Id);
                Assert.Equal("Log", read.Name);
                Assert.True(read.HasErrors);
                Assert.Equal(log.SyncTime, read.SyncTime);

                // An operation body reads back through the operation settings, the bind giving the id.
                var operationSerializer = new JsonSerializer();
                operationSerializer.SetOperationSettings();
                // Reading the bind path back fills SyncLogId with the log's Id.
                Assert.Equal(log.Id, sent.ToObject<SyncError>(operationSerializer).SyncLogId);
            }
        }

        /// <summary>
        /// Applies the given settings to a fresh serializer and parses the output into a JObject,
        /// so the assertions can look up sent attributes by name.
        /// </summary>
        private static JObject Serialize(object value, Action<JsonSerializer> settings)
        {
            var serializer = new JsonSerializer();
            settings(serializer);
            var writer = new StringWriter();
            serializer.Serialize(writer, value);
            return JObject.Parse(writer.ToString());
        }
    }
}
