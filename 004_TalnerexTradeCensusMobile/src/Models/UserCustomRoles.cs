namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Trade census roles of a user (hsem_tradecensusrole option set), same values as TradeCensusRole
    /// </summary>
    public enum UserCustomRoles
    {
        Enumerator = 431830000,
        Backchecker = 431830001
    }
}
