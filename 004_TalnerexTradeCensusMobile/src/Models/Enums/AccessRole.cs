/*
 * Access roles are numbered implicitly from zero, so None is the default value.
 */
namespace Talnerex.TradeCensus.Mobile.Models.Enums
{
    public enum AccessRole
    {
        None,
        Auditor,
        SalesRep
    }
}
