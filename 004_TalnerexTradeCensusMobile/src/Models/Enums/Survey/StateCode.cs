namespace Talnerex.TradeCensus.Mobile.Models.Enums.Survey
{
    /// <summary>
    /// State code of a survey (statecode): Active 0, Inactive 1
    /// </summary>
    public enum StateCode
    {
        Active = 0,
        Inactive = 1
    }
}
