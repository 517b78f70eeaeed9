/*
 * Refills a local SQLite table with every record a FetchXML query returns, page by page. If the
 * table already exists, its rows are first deleted, except rows whose Id matches the ContentId of
 * an operation still queued for this entity type. Pages are then requested until a response
 * carries no paging cookie. Each response's cookie and the next page number form the following
 * request.
 */
namespace Talnerex.SEM.Synchronization.Jobs
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Talnerex.SEM.Synchronization.Operations;
    using SQLite;
    using Talnerex.SEM.Synchronization.OData;
    using Talnerex.SEM.Synchronization.Extensions;
    using Talnerex.SEM.Synchronization.Resources;

    /// <summary>
    /// Represents a job that fetches all entities available using FetchXML.
    /// </summary>
    /// <typeparam name="T">The entity type to fetch.</typeparam>
    public sealed class FetchXmlJob<T> : Job
        where T : class, new()
    {
        /// <summary>
        /// Gets or sets the FetchXML query.
        /// </summary>
        public string FetchXml { get; set; }

        /// <inheritdoc/>
        protected override async Task OnExecuteAsync(ISynchronizationContext context)
        {
            var connection = context.Platform.DatabaseConnection;

            // create table if it doesn't exist
            if (!await connection.TableExistsAsync<T>())
            {
                await connection.CreateTableAsync<T>();

                context.Platform.Logger.WriteDebug(Messages.CreatedTable, typeof(T).Name);
            }
            else
            {
                // Clearing runs only for a table that already existed, since a newly created one
                // is empty.
                await this.ClearTable(context);

                context.Platform.Logger.WriteInformation(Messages.DeletedAllRecords, typeof(T).Name);
            }

            // run fetch loops
            PagingCookie pagingCookie = null;
            // The first request uses no page number. The counter is incremented after each
            // response, so the first continuation request sends page 2 with the cookie returned
            // for page 1.
            int page = 1;

            while (true)
            {
                ODataFetchXml<T> query = null;

                if (pagingCookie == null)
                {
                    query = new ODataFetchXml<T> 
                    { 
                        FetchXml = this.FetchXml
                    };

                    context.Platform.Logger.WriteInformation(Messages.QueryForType, typeof(T).Name);
                }
                else
                {
                    query = new ODataFetchXml<T>(pagingCookie, page);
                    // The continuation query gets its cookie and page from the constructor, but
                    // the FetchXML text must still be set again.
                    query.FetchXml = this.FetchXml;

                    context.Platform.Logger.WriteDebug(Messages.ContinueingQueryForType, typeof(T).Name);
                }

                var message = await context.ODataClient.ExecuteAsync(query);
                var query2 = message as ODataFetchXml<T>;
                var response = query2.Response;

                context.Platform.Logger.WriteInformation(Messages.DownloadedAmountOfRecords, response.Count, typeof(T).Name);

                // Insert-or-replace keeps a downloaded row from failing when a row with the same
                // key was spared by ClearTable.
                var count = await connection.InsertOrReplaceAllAsync(response);

                context.Platform.Logger.WriteInformation(Messages.StoredAmountOfRecords, count, typeof(T).Name);

                pagingCookie = query2.PagingCookie;
                page += 1;
                query = null;

                if (pagingCookie == null)
                {
                    break;
                }
            }
        }

        private async Task ClearTable(ISynchronizationContext context)
        {
            var connection = context.Platform.DatabaseConnection;
            var query = $"delete from '{typeof(T).Name}'";

            // Queued operations are matched by the type's full name, while the table is named by
            // its short name.
            IList<Operation> opsQueue = await context.OperationQueue.RetrieveQueuedOperationsByEntityTypeName(typeof(T).FullName);
         
            var where = string.Empty;
            // Each ContentId is written as a quoted hyphenated GUID, with duplicates removed, so
            // two operations on one record give one entry. With no queued operations the delete
            // has no where clause and empties the table.
            if (opsQueue.Any())
            {
                where = string.Join(",", opsQueue.Select(o =>  $"'{o.ContentId.ToString("D")}'").Distinct());
                query = $"{query} where Id NOT IN ({where})";
            }

            await connection.ExecuteAsync(query);
        }
    }
}
