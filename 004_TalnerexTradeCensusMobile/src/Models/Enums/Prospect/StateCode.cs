namespace Talnerex.TradeCensus.Mobile.Models.Enums.Prospect
{
    /// <summary>
    /// State code of a prospect (lead statecode): Open 0, Qualified 1, Disqualified 2
    /// </summary>
    public enum StateCode
    {
        Open = 0,
        Qualified = 1,
        Disqualified = 2
    }
}
