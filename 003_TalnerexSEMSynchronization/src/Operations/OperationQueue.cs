using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace Talnerex.SEM.Synchronization.Operations
{
	/// <summary>
	/// A first-in, first-out queue kept in the Operation table. A dequeued operation is marked
	/// Processing and a failed one Failed, so neither is handed out again until
	/// ResetOperationStatussesAsync queues them again.
	/// </summary>
	public sealed class OperationQueue : IOperationQueue
	{
		#region Fields
		private readonly SQLiteAsyncConnection connection;
		#endregion

		#region Constructor
		public OperationQueue(SQLiteAsyncConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}

			this.connection = connection;
		}
		#endregion

		#region Methods
		public Task InitializeAsync()
		{
			return this.connection.CreateTableAsync<Operation>();
		}

		/// <summary>
		/// The sequence number is read and the row inserted in one transaction, so two operations
		/// never share a place in the queue.
		/// </summary>
		public Task EnqueueAsync(Operation operation)
		{
			if (operation == null)
			{
				throw new ArgumentNullException("operation");
			}

			return this.connection.RunInTransactionAsync(c =>
			{
				operation.Status = OperationStatus.Queued;
				operation.Sequence = c.ExecuteScalar<long>("select ifnull(max(Sequence), 0) + 1 from Operation");
				c.Insert(operation);
			});
		}

		/// <summary>
		/// Returns the oldest queued operation, marked Processing and with its Entity read back, or
		/// null when none is queued.
		/// </summary>
		public async Task<Operation> DequeueAsync()
		{
			var operation = await this.connection.Table<Operation>()
				.Where(o => o.Status == OperationStatus.Queued)
				.OrderBy(o => o.Sequence)
				.FirstOrDefaultAsync();

			if (operation == null)
			{
				return null;
			}

			operation.Status = OperationStatus.Processing;
			await this.connection.UpdateAsync(operation);
			await operation.DeserializeEntityAsync();

			return operation;
		}

		public Task FailOperationAsync(Operation operation, Exception exception)
		{
			operation.Status = OperationStatus.Failed;
			operation.ExceptionType = exception.GetType().ToString();

			return this.connection.UpdateAsync(operation);
		}

		public Task DeleteOperationAsync(Operation operation)
		{
			return this.connection.DeleteAsync(operation);
		}

		/// <summary>
		/// Operations left Processing by an interrupted run and those that failed are queued again.
		/// </summary>
		public Task ResetOperationStatussesAsync()
		{
			return this.connection.ExecuteAsync(
				"update Operation set Status = ? where Status = ? or Status = ?",
				(int)OperationStatus.Queued,
				(int)OperationStatus.Processing,
				(int)OperationStatus.Failed);
		}

		/// <summary>
		/// Every operation for the type, whatever its status.
		/// </summary>
		public async Task<IList<Operation>> RetrieveQueuedOperationsByEntityTypeName(string entityTypeName)
		{
			return await this.connection.Table<Operation>().Where(o => o.ContentType == entityTypeName).ToListAsync();
		}
		#endregion
	}
}
