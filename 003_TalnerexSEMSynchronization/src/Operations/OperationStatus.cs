/*
 * States an operation can be in: queued, processing, processed or failed.
 */
namespace Talnerex.SEM.Synchronization.Operations
{
	public enum OperationStatus
	{
		Queued,
		Processing,
		Processed,
		Failed
	}
}
