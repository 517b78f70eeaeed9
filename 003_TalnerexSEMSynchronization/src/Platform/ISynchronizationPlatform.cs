/*
 * Extends IPlatform with an asynchronous SQLite connection, plus clear, reset and export
 * operations that each return a boolean.
 */
using System.Threading.Tasks;
using Talnerex.SEM.Platform;
using SQLite;

namespace Talnerex.SEM.Synchronization.Platform
{
	public interface ISynchronizationPlatform : IPlatform
	{
		SQLiteAsyncConnection DatabaseConnection { get; }

		Task<bool> ClearAsync();
		Task<bool> ResetAsync();
		Task<bool> ExportAsync(bool applicationUpgradeExport = false);
	}
}
