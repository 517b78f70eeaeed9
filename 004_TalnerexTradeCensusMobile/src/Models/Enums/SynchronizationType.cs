/*
 * Implicit numbering makes All 0, which is also the default, and Planned 1.
 */
namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
	public enum SynchronizationType
	{
		All,
		Planned
	}
}
