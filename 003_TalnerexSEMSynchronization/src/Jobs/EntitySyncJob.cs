namespace Talnerex.SEM.Synchronization.Jobs
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Talnerex.SEM.Synchronization.Extensions;
    using Talnerex.SEM.Synchronization.OData;
    using Talnerex.SEM.Synchronization.Resources;
    using SQLite;

    /// <summary>
    /// Represents a job that downloads recently changed entities.
    /// </summary>
    /// <typeparam name="T">The type to download.</typeparam>
    public sealed class EntitySyncJob<T> : Job
        where T : class, ITrackableEntity, new()
    {
        /// <summary>
        /// Gets or sets the delegate for calculating the filter.
        /// </summary>
        /// <remarks>
        /// This delegate will be executed asynchronously, so it's safe to
        /// do IO in it if necessary.
        /// If both delegates are set, <see cref="FilterTask"/> will be used.
        /// </remarks>
        public Func<string> Filter { get; set; }

        /// <summary>
        /// Gets or sets the delegate for calculating the filter asynchronously.
        /// </summary>
        public Func<Task<string>> FilterTask { get; set; }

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

            // create details table if it doesn't exist
            if (!await connection.TableExistsAsync<SynchronizationDetails>())
            {
                await connection.CreateTableAsync<SynchronizationDetails>();

                context.Platform.Logger.WriteDebug(Messages.CreatedTable, typeof(SynchronizationDetails).Name);
            }

            // find details, create if not exists
            var jobName = this.GetType().Name;
            var typeName = typeof(T).Name;
            var details = await connection.Table<SynchronizationDetails>().Where(d => d.Job == jobName && d.Type == typeName).FirstOrDefaultAsync();
            
            if (details == null)
            {
                // A first run starts from 1900 in UTC, so the date filter admits every record and
                // the whole set is downloaded.
                details = new SynchronizationDetails { Job = jobName, Type = typeName, LastExecuted = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc) };

                // InsertAsync reports the number of rows written; anything but one means the
                // details row is not there for the final update.
                if (await connection.InsertAsync(details) == 1)
                {
                    context.Platform.Logger.WriteDebug(Messages.CreatedSynchronizationDetails);
                }
                else
                {
                    throw new DataMisalignedException();
                }
            }

            // run download loops
            string continuationToken = null;
            var startedOn = DateTime.Now;

            // Each pass downloads one page and stores it before asking for the next, so a failed
            // page leaves earlier pages in the table while LastExecuted keeps its old value; the
            // next run then downloads them again.
            while (true)
            {
                ODataQuery<T> query;

                if (continuationToken == null)
                {
                    // A record matches when either its creation or its change time is later than
                    // the last run, so new records that were never edited are included too.
                    query = new ODataQuery<T> 
                    { 
                        Filter = $"(createdon gt {details.LastExecuted.ToCrmString()} or modifiedon gt {details.LastExecuted.ToCrmString()})"
                    };

                    // custom filter
                    if (this.FilterTask != null)
                    {
                        // FilterTask wins over Filter when both are set; a null or empty result
                        // leaves only the date filter.
                        var filter = await this.FilterTask();

                        if (!string.IsNullOrEmpty(filter))
                        {
                            // The custom filter is wrapped in parentheses so an "or" inside it
                            // cannot escape the "and" with the date clause.
                            query.Filter += $" and ({filter})";
                        }
                    }
                    else if (this.Filter != null)
                    {
                        var filter = this.Filter();

                        if (!string.IsNullOrEmpty(filter))
                        {
                            query.Filter += $" and ({filter})";
                        }
                    }

                    context.Platform.Logger.WriteInformation(Messages.QueryForType, typeof(T).Name);
                }
                else
                {
                    // Follow-up pages are built from the continuation token alone, so the filter
                    // is only worked out once per run.
                    query = new ODataQuery<T>(continuationToken);

                    context.Platform.Logger.WriteDebug(Messages.ContinueingQueryForType, typeof(T).Name);
                }

                var message = await context.ODataClient.ExecuteAsync(query);
                var query2 = message as ODataQuery<T>;
                var response = query2.Response;

                context.Platform.Logger.WriteInformation(Messages.DownloadedAmountOfRecords, response.Count, typeof(T).Name);

                // Insert or replace lets a record that is already stored be overwritten by its
                // newer server copy instead of failing on the key.
                var count = await connection.InsertOrReplaceAllAsync(response);

                context.Platform.Logger.WriteInformation(Messages.StoredAmountOfRecords, count, typeof(T).Name);

                continuationToken = query2.ContinuationToken;
                query = null;
                query2 = null;

                // LastExecuted is stamped only after the last page is stored. Its value is the
                // local clock taken before the first request, so a record changed while the pages
                // were downloading is asked for again by the next run.
                if (string.IsNullOrEmpty(continuationToken))
                {
                    // set last executed to the start of this run
                    details.LastExecuted = startedOn;

                    await connection.UpdateAsync(details);

                    break;
                }
            }
        }
    }
}
