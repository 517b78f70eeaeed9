using System;
using SQLite;

namespace Talnerex.SEM.Synchronization
{
	/// <summary>
	/// Represents an record in which current synchronization job details are stored.
	/// </summary>
	public sealed class SynchronizationDetails
	{
		/// <summary>
		/// Gets or sets the unique identifier of the synchronization details record.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the synchronization job.
		/// </summary>
		public string Job { get; set; }

		/// <summary>
		/// Gets or sets the type of synchronization job.
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		/// Gets or sets the date of the last synchronization.
		/// </summary>
		public DateTime LastExecuted { get; set; }
	}
}
