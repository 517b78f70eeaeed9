namespace Talnerex.TradeCensus.Mobile.Models.Enums.Prospect
{
    /// <summary>
    /// Status code of a prospect (lead statuscode): New 1, Contacted 2
    /// (= Primitives.AccountStatus.Open and .Qualified, the statuses downloaded)
    /// </summary>
    public enum StatusCode
    {
        New = 1,
        Contacted = 2
    }
}
