using System;
using SQLite;

namespace Talnerex.SEM.Synchronization.Versioning
{
	/// <summary>
	/// Entity containing values about the application version being synchronized.
	/// </summary>
	public sealed class ApplicationVersion
	{
		/// <summary>
		/// Gets or sets the unique identifier.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the application version.
		/// </summary>
		public string PackageVersion { get; set; }
	}
}
