/*
 * String key constants for configuration entries; each value equals its member name, so renaming a
 * member without changing its string keeps the old key.
 */
namespace Talnerex.SEM.Synchronization
{
	public static class Configurations
	{
		public const string Organization = "Organization";
		public const string OrganizationUri = "OrganizationUri";
		public const string OrganizationApiUri = "OrganizationApiUri";
		public const string OrganizationWebApiUri = "OrganizationWebApiUri";
		public const string UserId = "UserId";
		public const string LastSynchronized = "LastSynchronized";
		public const string CRMBusinessUnitId = "CRMBusinessUnitId";
	}
}
