/*
 * Declares an update check and a forced logout, both awaitable and neither returning a result.
 */
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.Services.Interfaces
{
	public interface IAppUpdateService
	{
		Task CheckApplicationUpdates();

		Task ForcedLogout();
	}
}
