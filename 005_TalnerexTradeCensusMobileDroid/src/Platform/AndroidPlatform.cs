/*
 * Provides the Android-specific storage and export behaviour for BasePlatform, all built around
 * one database file in the app's personal folder. ClearAsync closes the connection, deletes that
 * file and clears configuration. ExportAsync makes a timestamped folder under the public Downloads
 * directory and copies the database there. It then writes each file from the document context,
 * resolved from the app container, into the same folder. Only user-initiated exports show a
 * confirmation dialog.
 */
using Android.App;
using Android.Content;
using System;
using System.IO;
using Acr.UserDialogs;
using Talnerex.SEM.Platform;
using Talnerex.SEM.SharePoint;
using Talnerex.TradeCensus.Mobile.Common;
using Ninject;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Talnerex.TradeCensus.Mobile.Droid.Platform
{
	public class AndroidPlatform : BasePlatform
	{
		private readonly IUserDialogs _dialogService;

		public AndroidPlatform(IAuthenticationService authenticationService, IConfigurationService configurationService, ILogger logger, IAnalyticsService analyticsService, IUserDialogs dialogService) : base(authenticationService, configurationService, logger, analyticsService)
		{
			_dialogService = dialogService;
		}

		public override string Version => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName.ToString();

        protected override string DatabasePath
		{
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Constants.DatabaseName);
            }
        }

		public override async System.Threading.Tasks.Task<bool> ClearAsync()
		{
			try
			{
				// The connection is closed before the delete so that the database file is not in
				// use when it is removed.
				CloseDatabaseConnection();
				File.Delete(DatabasePath);
			}
			catch (UnauthorizedAccessException ex)
			{
				AnalyticsService.TrackException(ex);
				return false;
			}
			catch (FileNotFoundException ex)
			{
				AnalyticsService.TrackException(ex);
				return false;
			}

			// Configuration is cleared only after the delete succeeds. Either caught exception
			// returns false and leaves it untouched, and other exceptions propagate.
			ConfigurationService.Clear();

			return true;
		}

		public override async System.Threading.Tasks.Task<bool> ExportAsync(bool applicationUpgradeExport = false)
		{
			var tcDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path;
			DirectoryInfo newDir;

			if (applicationUpgradeExport)
			{
				// The name has minute precision, so two exports in the same minute share a folder;
				// CreateDirectory returns an existing directory rather than failing.
				newDir = Directory.CreateDirectory(Path.Combine(tcDirectory, $"TC App Upgrade Export " + DateTime.Now.ToString("dd-MM-yyyy HH:mm")));
			}
			else
			{
				newDir = Directory.CreateDirectory(Path.Combine(tcDirectory, $"TC User Export " + DateTime.Now.ToString("dd-MM-yyyy HH:mm")));
			}

			// The suffix is the int hash of a new Guid (possibly negative), so repeated copies
			// into a shared folder get distinct names for File.Copy.
			string newDbFile = Path.Combine(newDir.FullName, string.Concat("TradeCensus", Guid.NewGuid().GetHashCode(), ".db3"));

			File.Copy(this.DatabasePath, newDbFile);
			await CopyFilesToExportFolder(newDir.FullName);


			// Upgrade exports run silently.
			if (!applicationUpgradeExport)
			{
				await _dialogService.AlertAsync("Exported database to " + newDbFile, "Database exported");
			}

			return true;
		}

		private async System.Threading.Tasks.Task CopyFilesToExportFolder(string exportFolder)
		{
			var documentContext = App.Container.Get<IDocumentContext>();
			var totalFiles = await documentContext.GetFilesAsync();

			foreach (var file in totalFiles)
			{
				// File.Create overwrites, so document files with equal names replace each other.
				using (var fileStream = File.Create(Path.Combine(exportFolder, file.FileName)))
				{
					fileStream.Write(file.Data, 0, file.Data.Length);
				}
			}
		}
	}
}
