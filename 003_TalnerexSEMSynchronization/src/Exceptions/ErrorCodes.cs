/*
 * String error codes grouped by leading digit: 1xxx for the CRM exception types, 2000 for network,
 * 3xxx for user and organization problems, and 4xxx for unknown and conversion failures.
 */
namespace Talnerex.SEM.Synchronization.Exceptions
{
	public static class ErrorCodes
	{
		public const string DuplicateRecord = "1001";
		public const string ClosedRecord = "1002";
		public const string Privilege = "1003";
		public const string NotFound = "1004";
		public const string Unexpected = "1000";

		public const string Network = "2000";

		public const string User = "3000";
		public const string UserProfile = "3001";
		public const string NoOrganization = "3002";

		public const string UnknownException = "4000";
		public const string ConversionException = "4001";
	}
}
