using System;
using System.ComponentModel;
using SQLite;

namespace Talnerex.SEM.Synchronization
{
	/// <summary>
	/// Base of every synced entity. A new instance gets a fresh Id, which is also its SQLite key.
	/// </summary>
	public abstract class Entity : IEntity, INotifyPropertyChanged
	{
		protected Entity()
		{
			this.Id = Guid.NewGuid();
		}

		[PrimaryKey]
		public Guid Id { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
