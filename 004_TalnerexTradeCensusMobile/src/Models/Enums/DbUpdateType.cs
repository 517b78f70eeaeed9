/*
 * Implicit numbering makes SemDb 0 and DocumentDb 1, so reordering the members changes their
 * values.
 */
namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
	public enum DbUpdateType
	{
		SemDb,
		DocumentDb
	}
}
