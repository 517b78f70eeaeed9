namespace Talnerex.SEM.Platform.Primitives
{
    /// <summary>
    /// Prospect type of a lead (hsem_prospecttype): TcProspect 431830000, a trade census outlet
    /// </summary>
    public enum ProspectType
    {
        TcProspect = 431830000
    }
}
