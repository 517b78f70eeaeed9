namespace Talnerex.TradeCensus.Mobile.Models.Enums.SurveyQuestion
{
    /// <summary>
    /// State code of a survey question (statecode): Active 0, Inactive 1 (removed locally by the clean-up)
    /// </summary>
    public enum StateCode
    {
        Active = 0,
        Inactive = 1
    }
}
