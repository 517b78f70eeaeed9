/*
 * Gives BasePlatform the Android app version and the document database file location.
 */
using System.IO;
using Android.App;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.SEM.Platform;
using Environment = System.Environment;

namespace Talnerex.TradeCensus.Mobile.Droid.Platform
{
    public class AndroidDocumentPlatform : BasePlatform
    {
        public AndroidDocumentPlatform(IAuthenticationService authenticationService, IConfigurationService configurationService, ILogger logger, IAnalyticsService analyticsService)
            : base(authenticationService, configurationService, logger, analyticsService)
        {
        }

        /// <summary>
        /// Reads VersionName from this package's PackageInfo.
        /// </summary>
        public override string Version => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName.ToString();

        /// <summary>
        /// Joins Constants.DocumentDatabaseName onto the Personal special folder.
        /// </summary>
        protected override string DatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Constants.DocumentDatabaseName);
    }
}
