using System;

using SQLite;

namespace Talnerex.SEM.Synchronization.Users
{
	/// <summary>
	/// Model representing a user.
	/// </summary>
	public sealed class User
	{
		/// <summary>
		/// Gets or sets the user identifier;
		/// </summary>
		[PrimaryKey]
		public Guid UserId { get; set; }
		
		/// <summary>
		/// Filled by the WhoAmI response through the mapping registered in UserWebClient.
		/// </summary>
		public Guid BusinessUnitId { get; set; }

		public Guid OrganizationId { get; set; }
	}
}
