using System;

namespace Talnerex.SEM.Synchronization.Users
{
	/// <summary>
	/// Model representing a user role in CRM.
	/// </summary>
	public sealed class UserRole
	{
		/// <summary>
		/// Gets or sets the unique identifier.
		/// </summary>
		public Guid Id { get; set; }
		/// <summary>
		/// Gets or sets the role name.
		/// </summary>
		public string Name { get; set; }
	}
}
