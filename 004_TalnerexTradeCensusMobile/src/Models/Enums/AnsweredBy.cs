/*
 * Members have explicit values and none of them is zero, so the default value matches no member.
 */
namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
    public enum AnsweredBy
    {
        Enumerator = 915240000,
        BackChecker = 915240001
    }
}
