using Talnerex.SEM.Synchronization.Extensions;
using Talnerex.SEM.Synchronization.OData;
using Talnerex.SEM.Synchronization.Resources;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Talnerex.SEM.Synchronization.Jobs
{
    /// <summary>
    /// Fetch a XML string off the CRM system for a type
    /// </summary>
    /// <typeparam name="T">The type to fetch</typeparam>
    public sealed class EntityFetchXmlJob<T> : Job where T : class, ITrackableEntity, new()
    {
        /// <summary>
        /// The fetch XML template; {0} is replaced by the time of the last execution.
        /// </summary>
        public string FetchXml { get; set; }

        public int Id { get; set; }
        
        protected override async Task OnExecuteAsync(ISynchronizationContext context)
        {
            var conn = context.Platform.DatabaseConnection;
            // Both tables must exist before the lookup and inserts below.
            if (!await conn.TableExistsAsync<T>())
            {
                await conn.CreateTableAsync<T>();
                context.Platform.Logger.WriteDebug(Messages.CreatedTable, typeof(T).Name);
            }
            if (!await conn.TableExistsAsync<SynchronizationDetails>())
            {
                await conn.CreateTableAsync<SynchronizationDetails>();
                context.Platform.Logger.WriteDebug(Messages.CreatedTable, typeof(SynchronizationDetails).Name);
            }
            var jobName = this.GetType().Name;
            // The Id is part of the key, so several jobs for the same type keep separate last-run
            // times.
            var typeName = String.Format("{0} - {1}", this.Id, typeof(T).Name);

            // Find our synchronization item for the job
            var syncDetails = await conn.Table<SynchronizationDetails>()
                .Where(d => d.Job == jobName && d.Type == typeName)
                .FirstOrDefaultAsync();
            if (syncDetails == null)
            {
                // The first run has no stored time, so the 1900 start makes the template match
                // every record.
                syncDetails = new SynchronizationDetails()
                {
                    Job = jobName,
                    Type = typeName,
                    LastExecuted = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                };
                var rowsAffected = await conn.InsertAsync(syncDetails);

                if (rowsAffected == 1)
                {
                    context.Platform.Logger.WriteDebug(Messages.CreatedSynchronizationDetails);
                }
                else
                {
                    // Stops the job when the insert does not report exactly one row, before any
                    // query runs.
                    throw new System.DataMisalignedException();
                }
            }

            PagingCookie cookie = null;
            var startedOn = DateTime.Now;
            // Numbers the page to request with the cookie; it is 2 on the first continuation,
            // since the first request is page 1.
            var count = 1;
            do
            {
                ODataFetchXml<T> message = null;
                if (cookie == null)
                {
                    message = new ODataFetchXml<T>();
                    message.FetchXml = String.Format(this.FetchXml, syncDetails.LastExecuted.ToCrmString());
                    context.Platform.Logger.WriteInformation(Messages.QueryForType, typeof(T).Name);
                }
                else
                {
                    message = new ODataFetchXml<T>(cookie, count);
                    // Uses the same LastExecuted as the first page, so every page belongs to one
                    // query.
                    message.FetchXml = String.Format(this.FetchXml, syncDetails.LastExecuted.ToCrmString());
                    context.Platform.Logger.WriteDebug(Messages.ContinueingQueryForType, typeof(T).Name);
                }
                var response = await context.ODataClient.ExecuteAsync(message);

                var templatedResponse = response as ODataFetchXml<T>;
                var list = templatedResponse.Response;

                context.Platform.Logger.WriteInformation(Messages.DownloadedAmountOfRecords, list.Count, typeof(T).Name);

                // Records fetched again in a later run replace their stored row by key instead of
                // duplicating it.
                var res = await conn.InsertOrReplaceAllAsync(list);

                context.Platform.Logger.WriteInformation(Messages.StoredAmountOfRecords, res, typeof(T).Name);

                cookie = templatedResponse.PagingCookie;
                count++;
            } while (cookie != null);
            // Stamped only after every page is stored, so an exception on any page leaves the old
            // time and the next run fetches the whole range again. The time is taken before the
            // first request, so a record changed while paging is fetched again by the next run.
            syncDetails.LastExecuted = startedOn;
            await conn.UpdateAsync(syncDetails);
        }
    }
}
