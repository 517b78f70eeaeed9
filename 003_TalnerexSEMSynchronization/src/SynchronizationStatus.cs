/*
 * Result of ISynchronizationContext.InitializeAsync: organization required, synchronization
 * required, or initialized.
 */
namespace Talnerex.SEM.Synchronization
{
	public enum SynchronizationStatus
	{
		OrganizationRequired,
		SynchronizationRequired,
		Initialized
	}
}
