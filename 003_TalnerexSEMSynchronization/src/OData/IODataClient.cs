/*
 * Executes an OData message asynchronously and returns an OData message as its result.
 */
using System.Threading.Tasks;

namespace Talnerex.SEM.Synchronization.OData
{
	public interface IODataClient
	{
		Task<ODataMessage> ExecuteAsync(ODataMessage message);
	}
}
