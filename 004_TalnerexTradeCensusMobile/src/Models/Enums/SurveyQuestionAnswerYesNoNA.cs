/*
 * Yes, No and Na have explicit values and none is zero, so the default value matches no member.
 */
namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
	public enum SurveyQuestionAnswerYesNoNA
	{
		Yes = 915240000,
		No = 915240001,
		Na = 915240002
	}
}
