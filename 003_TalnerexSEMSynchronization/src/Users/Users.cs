/*
 * Role definitions for tablet users. They consist of an enum of access roles with explicit
 * consecutive integer values, string constants naming security roles, and an enum choosing all or
 * planned synchronization.
 */
namespace Talnerex.SEM.Synchronization.Users
{
	public enum TabletAccessRole
	{
		/// <summary>
		/// The values are explicit, so reordering members keeps their numbers; Auditor stays
		/// 431830001 wherever it is declared.
		/// </summary>
		SalesRep = 431830000,
		Auditor = 431830001,
		None = 431830002,
		Other = 431830003
	}
	public static class UserRoles
	{
		public const string Activation = "Activations: Tablet Access";
		public const string Assets = "Assets: Tablet Access";
		public const string Cases = "Cases: Tablet Access";
		public const string Core = "Core: Tablet Access";
		public const string KPIOutletExecutionCheck = "KPI: Outlet Execution Check Tablet Access";
		public const string Survey = "Survey: Tablet Access";
		public const string AssetsAudit = "Assets: Tablet Access (Audit)";
		public const string CoreAuditBusinessUnitLevel = "Core: Tablet Auditor (Business Unit)";
		public const string CoreAuditOrganizationalLevel = "Core: Tablet Auditor (Organization)";
		public const string KPIOutletExecutionAudit = "KPI: Outlet Execution Audit Tablet Access";
		public const string Tester = "Core: Tester";
	}
	public enum SynchronizationType
	{
		All,
		Planned
	}
}
