namespace Talnerex.TradeCensus.Mobile.Models.Enums.Survey
{
    /// <summary>
    /// Back check status of a survey (ava_backcheckstatus).
    /// Values: Pending 915240000 (= Primitives.BackCheckStatus.Assigned, downloaded for back checking), Draft 915240001.
    /// </summary>
    public enum BackCheckStatusCode
    {
        Pending = 915240000,
        Draft = 915240001
    }
}
