/*
 * Neither member is zero. The numbers differ from those of AnsweredBy's members with the same
 * names, so the two enums do not convert into each other by value.
 */
namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
	public enum TradeCensusRole
	{
		Enumerator = 431830000,
		BackChecker = 431830001
	}
}
