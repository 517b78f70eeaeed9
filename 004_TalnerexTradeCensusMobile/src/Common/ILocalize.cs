using System.Globalization;

namespace Talnerex.TradeCensus.Mobile.Common
{
    /// <summary>
    /// The device language as a .NET culture, implemented per platform.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
