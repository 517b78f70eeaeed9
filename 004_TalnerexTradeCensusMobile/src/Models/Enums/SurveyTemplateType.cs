/*
 * Both members have explicit values and neither is zero, so the default value matches no member.
 */
namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
	public enum SurveyTemplateType
	{
		SEM = 915240000,
		TradeCensus = 915240001
	}
}
