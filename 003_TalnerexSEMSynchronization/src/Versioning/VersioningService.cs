/*
 * Keeps one application version string in a local ApplicationVersion table. SetVersionAsync
 * creates the table when it is missing, then inserts a row or updates the first row found.
 * GetVersionAsync returns null when the table or the row is absent, and never creates the table.
 */
using System.Threading.Tasks;

using Talnerex.SEM.Synchronization.Platform;
using Talnerex.SEM.Synchronization.Extensions;

namespace Talnerex.SEM.Synchronization.Versioning
{
	public sealed class VersioningService : IVersioningService
	{
		private readonly ISynchronizationPlatform platform;

		public VersioningService (ISynchronizationPlatform platform)
		{
			this.platform = platform;
		}

		public async Task SetVersionAsync (string version)
		{
			ApplicationVersion applicationVersion = null;

			bool tableExists = await platform.DatabaseConnection.TableExistsAsync<ApplicationVersion>();

			// A freshly created table has no rows, so the lookup is skipped and the insert branch
			// runs.
			if (!tableExists)
			{
				// create table
				await platform.DatabaseConnection.CreateTableAsync<ApplicationVersion>();
			}
			else
			{
				// Only the first row is read and updated; any further rows are left as they are.
				applicationVersion = await platform.DatabaseConnection.Table<ApplicationVersion>().FirstOrDefaultAsync();
			}

			if (applicationVersion == null) 
			{
				// insert record
				applicationVersion = new ApplicationVersion { PackageVersion = version };
				await platform.DatabaseConnection.InsertAsync (applicationVersion);
			}
			else 
			{
				// update record
				applicationVersion.PackageVersion = version;
				await platform.DatabaseConnection.UpdateAsync (applicationVersion);
			}
		}

		public async Task<string> GetVersionAsync ()
		{
			string version = null;

			bool tableExists = await platform.DatabaseConnection.TableExistsAsync<ApplicationVersion>();

			if (!tableExists)
			{
				return null;
			}

			ApplicationVersion applicationVersion = await platform.DatabaseConnection.Table<ApplicationVersion> ().FirstOrDefaultAsync ();

			if (applicationVersion != null)
				version = applicationVersion.PackageVersion;

			return version;
		}
	}
}
