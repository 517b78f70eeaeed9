namespace Talnerex.SEM.Platform.Primitives
{
    /// <summary>
    /// Back check status on the server (ava_backcheckstatus): Assigned 915240000,
    /// a survey assigned to a back checker (Models.Enums.Survey.BackCheckStatusCode.Pending)
    /// </summary>
    public enum BackCheckStatus
    {
        Assigned = 915240000
    }
}
