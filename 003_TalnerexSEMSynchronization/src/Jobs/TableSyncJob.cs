/*
 * Downloads every record of one entity type from the CRM through OData into a local SQLite table
 * named after the type. The table is created if it is missing. Otherwise it is emptied except for
 * rows whose Id still has a queued operation, so local changes waiting to upload are kept. Pages
 * are then fetched in a loop: the first request uses Filter, and later ones use the continuation
 * token from the previous reply until none comes back. Each page is written with
 * insert-or-replace, which overwrites any kept row that has the same key.
 */
using Talnerex.SEM.Synchronization.Extensions;
using Talnerex.SEM.Synchronization.OData;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Talnerex.SEM.Synchronization.Jobs
{
    public sealed class TableSyncJob<T> : Job where T : class, new()
    {
        #region Overriden methods
        protected override async Task OnExecuteAsync(ISynchronizationContext context)
        {
            SQLite.SQLiteAsyncConnection sqliteConnection = context.Platform.DatabaseConnection;
            if (!await sqliteConnection.TableExistsAsync<T>())
            {
                await sqliteConnection.CreateTableAsync<T>();
                context.Platform.Logger.WriteDebug(Messages.CreatedTable, typeof(T).Name);
            }
            else
            {
                await ClearTable(context);
                context.Platform.Logger.WriteInformation(Messages.DeletedAllRecords, typeof(T).Name);
            }

            // A null token marks the first page.
            string continuationToken = null;

            do
            {
                ODataQuery<T> query = null;
                if (string.IsNullOrEmpty(continuationToken))
                {
                    // Filter applies only to the first request; continuation queries are built
                    // from the token alone.
                    query = new ODataQuery<T>() { Filter = Filter };
                    context.Platform.Logger.WriteInformation(Messages.QueryForType, typeof(T).Name);
                }
                else
                {
                    query = new ODataQuery<T>(continuationToken);
                    context.Platform.Logger.WriteDebug(Messages.ContinueingQueryForType, typeof(T).Name);
                }

                ODataMessage response = await context.ODataClient.ExecuteAsync(query);
                ODataQuery<T> crmQuery = response as ODataQuery<T>;

                IList<T> items = crmQuery.Response;
                context.Platform.Logger.WriteInformation(Messages.DownloadedAmountOfRecords, items.Count, typeof(T).Name);

                int numberOfRowsAffected = await sqliteConnection.InsertOrReplaceAllAsync(items);
                context.Platform.Logger.WriteInformation(Messages.StoredAmountOfRecords, numberOfRowsAffected, typeof(T).Name);

                // An empty or null token from the reply ends the loop after this page has been
                // stored.
                continuationToken = crmQuery.ContinuationToken;
            }
            while (!string.IsNullOrEmpty(continuationToken));
        }
        #endregion

        private async Task ClearTable(ISynchronizationContext context)
        {
            SQLite.SQLiteAsyncConnection sqliteConnection = context.Platform.DatabaseConnection;
            string query = string.Format("delete from '{0}'", typeof(T).Name);
            // Operations are looked up by the type's full name, while the table uses its short
            // name.
            IList<Operation> pendingOperationsForType = await context.OperationQueue.RetrieveQueuedOperationsByEntityTypeName(typeof(T).FullName);
            var operationIdList = string.Empty;
            if (pendingOperationsForType.Any())
            {
                // Example: two queued operations on the same record collapse to one quoted id
                // after Distinct, giving "delete from 'T' where Id NOT IN ('<id>')". With no
                // operations the whole table is cleared.
                operationIdList = string.Join(",", pendingOperationsForType.Select(o => string.Format("'{0}'", o.ContentId.ToString("D"))).Distinct());
                query = string.Format("{0} where Id NOT IN ({1})", query, operationIdList);
            }
            await sqliteConnection.ExecuteAsync(query);
        }

        /// <summary>
        /// Used only when building the first query of a run.
        /// </summary>
        public string Filter { get; set; }
    }
}
