namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
    /// <summary>
    /// Trade census role of a user (hsem_tradecensusrole): Enumerator 431830000,
    /// Administrator 431830001 (the back checker, see TradeCensusRole)
    /// </summary>
    public enum UserRole
    {
        Enumerator = 431830000,
        Administrator = 431830001
    }
}
