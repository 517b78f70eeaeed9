namespace Talnerex.TradeCensus.Mobile.Models.Enums.Users
{
    /// <summary>
    /// Who answered a question (ava_answeredby), same values as AnsweredBy:
    /// TerritoryType 915240000 (the enumerator), CentralType 915240001 (the back checker)
    /// </summary>
    public enum EnumeratorType
    {
        TerritoryType = 915240000,
        CentralType = 915240001
    }
}
