/*
 * An entity that also exposes its creation and last modification timestamps.
 */
using System;

namespace Talnerex.SEM.Synchronization
{
	public interface ITrackableEntity : IEntity
	{
		DateTime CreatedOn { get; }
		DateTime ModifiedOn { get; }
	}
}
