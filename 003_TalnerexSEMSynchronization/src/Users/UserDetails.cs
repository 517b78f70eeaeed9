using System;
using System.Collections.Generic;
using System.Linq;

using SQLite;

namespace Talnerex.SEM.Synchronization.Users
{
	/// <summary>
	/// Model representing a user.
	/// </summary>
	public sealed class UserDetails
	{
		/// <summary>
		/// Gets or sets the user identifier;
		/// </summary>
		public Guid Id { get; set; }
		/// <summary>
		/// Gets or sets the user name.
		/// </summary>
		public string FullName { get; set; }
		/// <summary>
		/// Gets or sets the photo URL.
		/// </summary>
		public string PhotoUrl { get; set; }
		/// <summary>
		/// Gets or sets the count of planned visits.
		/// </summary>
		public int? PlannedVisitsCount { get; set; }
		/// <summary>
		/// Gets or sets the force-synchonization flag.
		/// </summary>
		public bool? ForceSync { get; set; } 
		/// <summary>
		/// Gets or sets the assigned territory identifier.
		/// </summary>
		public Guid? TerritoryId { get; set; } 
		/// <summary>
		/// Gets or sets the trade census territory identifier.
		/// </summary>
		public Guid? TradeCensusTerritoryId { get; set; } 
		/// <summary>
		/// Gets or sets the business unit identifier.
		/// </summary>
		public Guid BusinessUnitId { get; set; }
		/// <summary>
		/// Gets or sets the domain name of the user.
		/// </summary>
		public string DomainName { get; set; }
		/// <summary>
		/// Gets or sets a collection of associated roles.
		/// </summary>
		[Ignore]
		public List<UserRole> Roles { get; set; }

		/// <summary>
		/// Gets or sets the profile of the user.
		/// </summary>
		[Ignore]
		public UserProfile Profile { get; set; }
		/// <summary>
		/// Gets or sets the trade census role
		/// </summary>
        public int? TradeCensusRole { get; set; } 
		
		/// <summary>
		/// Returns whether the user has the specified role.
		/// </summary>
		/// <param name="role">The role.</param>
		/// <returns>Returns <c>true</c> if user has the specified role, otherwise <c>false</c>.</returns>
		public bool HasRole(string role)
		{
			// Null Roles, for example when roles were not loaded, counts as having no role.
			if (Roles == null)
			{
				return false;
			}

			// Exact, case-sensitive match on the role name.
			return Roles.Any(r => r.Name == role);
		}
	}
}
