/*
 * Asynchronous queue of operations: enqueue and dequeue, mark one failed with its exception,
 * delete one, reset statuses, and list queued operations for an entity type name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.SEM.Synchronization.Operations
{
	public interface IOperationQueue
	{
		Task InitializeAsync();
		Task EnqueueAsync(Operation operation);
		Task<Operation> DequeueAsync();
		Task FailOperationAsync(Operation operation, System.Exception exception);
		Task DeleteOperationAsync(Operation operation);
		Task ResetOperationStatussesAsync();

		Task<IList<Operation>> RetrieveQueuedOperationsByEntityTypeName(string entityTypeName);
	}
}
