namespace Talnerex.TradeCensus.Mobile.Models.Enums.SurveyQuestion
{
    /// <summary>
    /// Visibility of a survey question (ava_questionvisibility): Always 915240000, DependentOnPreciding 915240001
    /// (shown only when the preceding question has the option ShowForSelectedOption selected)
    /// </summary>
    public enum QuestionVisibility
    {
        Always = 915240000,
        DependentOnPreciding = 915240001
    }
}
