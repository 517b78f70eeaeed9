using System;
using SQLite;

namespace Talnerex.SEM.Synchronization
{
	/// <summary>
	/// Base of every synced entity. A new instance gets a fresh Id, which is also its SQLite key.
	/// </summary>
	public abstract class Entity : IEntity
	{
		protected Entity()
		{
			this.Id = Guid.NewGuid();
		}

		[PrimaryKey]
		public Guid Id { get; set; }
	}
}
