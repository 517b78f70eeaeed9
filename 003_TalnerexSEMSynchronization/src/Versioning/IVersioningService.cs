/*
 * Gets and sets a version string asynchronously.
 */
using System.Threading.Tasks;

namespace Talnerex.SEM.Synchronization.Versioning
{
	public interface IVersioningService
	{
		Task<string> GetVersionAsync();
		Task SetVersionAsync(string version);
	}
}
