namespace Talnerex.SEM.Platform.Primitives
{
    /// <summary>
    /// CRM record state (statecode): Active 0, Inactive 1
    /// </summary>
    public enum State
    {
        Active = 0,
        Inactive = 1
    }
}
