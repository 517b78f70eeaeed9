/*
 * An entity identified by a Guid; the context's create, update and delete methods take these.
 */
using System;

namespace Talnerex.SEM.Synchronization
{
	public interface IEntity
	{
		Guid Id { get; }
	}
}
