namespace Talnerex.TradeCensus.Mobile.Models.Enums.SurveyQuestionAnswerType
{
    /// <summary>
    /// Local status of an answer: Active 0, Inactive 1 (removed locally by the clean-up)
    /// </summary>
    public enum StatusCode
    {
        Active = 0,
        Inactive = 1
    }
}
