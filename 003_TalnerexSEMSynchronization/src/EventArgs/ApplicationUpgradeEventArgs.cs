/*
 * Event data for ISynchronizationContext.ApplicationUpgrade, holding old and new version strings
 * that default to null.
 */
using System;

namespace Talnerex.SEM.Synchronization.EventArgs
{
	public class ApplicationUpgradeEventArgs : System.EventArgs
	{
		public ApplicationUpgradeEventArgs(string oldVersion = null, string newVersion = null)
		{
			this.OldVersion = oldVersion;
			this.NewVersion = newVersion;
		}

		public string OldVersion { get; set; }
		public string NewVersion { get; set; }
	}
}
