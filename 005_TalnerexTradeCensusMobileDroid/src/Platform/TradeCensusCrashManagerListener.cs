/*
 * Makes HockeyApp upload crash reports automatically, without prompting the user.
 */
using HockeyApp.Android;

namespace Talnerex.TradeCensus.Mobile.Droid.Platform
{
	public class TradeCensusCrashManagerListener : CrashManagerListener
	{
		public override bool ShouldAutoUploadCrashes()
		{
			return true;
		}
	}
}
