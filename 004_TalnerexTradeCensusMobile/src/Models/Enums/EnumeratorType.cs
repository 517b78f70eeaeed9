/*
 * Implicit numbering makes Internal 0, which is also the default, and External 1.
 */
namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
	public enum EnumeratorType
	{
		Internal,
		External
	}
}
