/*
 * Deletes the local rows of entity type T from the table named after T's short type name. Rows
 * whose Id matches the ContentId of a queued operation for T's full name are kept. An optional
 * filter string, taken from FilterTask in preference to Filter, is put into the WHERE clause.
 * Nothing runs when TableExistsAsync reports no table for T.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Extensions;
using Talnerex.SEM.Synchronization.Resources;

namespace Talnerex.SEM.Synchronization.Jobs
{
	public sealed class CleanUpJob<T> : Job where T : class
	{
		#region Properties
		public Func<string> Filter { get; set; }
        
        public Func<Task<string>> FilterTask { get; set; }
		#endregion

		#region Methods
		protected override async Task OnExecuteAsync(ISynchronizationContext context)
		{
            var databaseConnection = context.Platform.DatabaseConnection;

            var tableExists = await databaseConnection.TableExistsAsync<T>();
			if (!tableExists)
			{
				return;
			}

			var operations = await context.OperationQueue.RetrieveQueuedOperationsByEntityTypeName(typeof(T).FullName);
			var operationsString = string.Empty;

			if (operations.Any())
			{
				// Ids are formatted with "D" (hyphenated, no braces), single-quoted and
				// de-duplicated, so two queued operations for one id give one entry.
				operationsString = string.Join(",", operations.Select(o => string.Format("'{0}'", o.ContentId.ToString("D"))).Distinct());
			}
			
			// Build query
			var query = string.Format(@"delete from '{0}'", typeof(T).Name);
			
			string filter = null;
            
			// Additional filter?			
			if (this.FilterTask != null)
			{
                // When both are set, FilterTask wins and Filter is never called.
                filter = await this.FilterTask();
			}
			else if (this.Filter != null)
			{
				filter = this.Filter();
			}

			// With neither a filter nor queued ids, no WHERE clause is added and every row in the
			// table is deleted.
			if (filter != null)
			{
				// The filter is wrapped in parentheses and queued ids are excluded with AND, so an OR
				// inside the filter cannot bypass the exclusion.
				query = string.Format(@"{0} where ({1})", query, filter);

				if (!string.IsNullOrWhiteSpace(operationsString))
				{
					query = string.Format(@"{0} and Id NOT IN ({1})", query, operationsString);
				}
			}
			else if (!string.IsNullOrWhiteSpace(operationsString))
			{
				query = string.Format(@"{0} where Id NOT IN ({1})", query, operationsString);
			}
            
			// Execute query
			await databaseConnection.ExecuteAsync(query);
		}
		#endregion
	}
}
