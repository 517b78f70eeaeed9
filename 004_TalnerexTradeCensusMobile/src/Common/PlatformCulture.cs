/*
 * Turns underscores into dashes and splits at the first dash; the normalized string is kept and
 * returned by ToString.
 */
using System;

namespace Talnerex.TradeCensus.Mobile.Common
{
    /// <summary>
    /// A platform culture name ("pt-BR", "zh_Hans_HK") split into its language and locale codes.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            // Null or empty input throws ArgumentException.
            if (string.IsNullOrEmpty(platformCultureString))
            {
                throw new ArgumentException(Constants.ExpectedCultureIdentifierMessage, nameof(platformCultureString));
            }

            PlatformString = platformCultureString.Replace("_", "-");
            var dashIndex = PlatformString.IndexOf("-", StringComparison.Ordinal);
            // For zh_Hans_HK this gives zh and Hans-HK; with no dash, or a dash in first place as
            // in -x, the whole string is the language and the locale is empty.
            if (dashIndex > 0)
            {
                LanguageCode = PlatformString.Substring(0, dashIndex);
                LocaleCode = PlatformString.Substring(dashIndex + 1);
            }
            else
            {
                LanguageCode = PlatformString;
                LocaleCode = string.Empty;
            }
        }

        public string PlatformString { get; private set; }

        public string LanguageCode { get; private set; }

        public string LocaleCode { get; private set; }

        public override string ToString()
        {
            return PlatformString;
        }
    }
}
