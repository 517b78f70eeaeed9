/*
 * Answer kinds with explicit values: SurveyComplete is -1 and None is 0, so None is the default.
 * The declared order does not follow the numbers.
 */
namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
	public enum SurveyAnswerType
	{
		SurveyComplete = -1,
		None = 0,
		YesOrNo = 915240001,
		YesNoOrNa = 915240000,
		MultipleOptions = 915240007,
		FreeText = 915240002,
		WholeNumber = 915240003,
		Decimal = 915240004,
		Currency = 915240005,
		Date = 915240006,
		Picture = 915240008,
		Statement = 915240009,
		LongNumbers = 915240010,
		ComboScreen = 915240011
	}
}
