/*
 * A unit of work that runs asynchronously against a synchronization context.
 */
using System.Threading.Tasks;

namespace Talnerex.SEM.Synchronization.Jobs
{
	public interface IJob
	{
		Task ExecuteAsync(ISynchronizationContext context);
	}
}
