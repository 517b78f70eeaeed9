namespace Talnerex.SEM.Platform.Primitives
{
    /// <summary>
    /// Lead status (statuscode) of the outlets downloaded: Open 1, Qualified 2
    /// (Models.Enums.Prospect.StatusCode New and Contacted)
    /// </summary>
    public enum AccountStatus
    {
        Open = 1,
        Qualified = 2
    }
}
