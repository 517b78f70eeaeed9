using System;
using System.Globalization;
using System.Threading;
using Talnerex.TradeCensus.Mobile.Common;
using Plugin.CurrentActivity;

namespace Talnerex.TradeCensus.Mobile.Droid.Platform
{
	public class Localize : ILocalize
	{
		public void SetLocale(CultureInfo ci)
		{
			// Sets both the formatting culture and the resource-lookup culture, on the current
			// thread only.
			Thread.CurrentThread.CurrentCulture = ci;
			Thread.CurrentThread.CurrentUICulture = ci;
		}

		/// <summary>
		/// Tries the full culture, then a language-only fallback, then English.
		/// </summary>
		public CultureInfo GetCurrentCultureInfo()
		{
			var netLanguage = "en";

			var androidLocale = Java.Util.Locale.Default;
			// Android separates parts with an underscore, so "en_US" becomes "en-US".
			netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));
			System.Globalization.CultureInfo ci = null;
			try
			{
				ci = new System.Globalization.CultureInfo(netLanguage);
			}
			catch (CultureNotFoundException)
			{
				// Android locale not valid .NET culture, fall back to the language code
				try
				{
					var fallback = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage));
					ci = new System.Globalization.CultureInfo(fallback);
				}
				catch (CultureNotFoundException)
				{
					// Android language not valid .NET culture, falling back to English
					ci = new System.Globalization.CultureInfo("en");
				}
			}
			return ci;
		}

		/// <summary>
		/// Only the listed Android codes are remapped; any other code passes through unchanged.
		/// </summary>
		string AndroidToDotnetLanguage (string androidLanguage)
		{
			var language = androidLanguage;
			switch (androidLanguage) {
			case "ms-BN":
			case "ms-MY":
			case "ms-SG":
				language = "ms";
				break;
			case "in-ID":	// Indonesian (Indonesia)
				language = "id-ID";	// .NET name
				break;
			case "gsw-CH":	// Schwiizertüütsch (Swiss German)
				language = "de-CH";	// High German (Switzerland)
				break;
			}
			return language;
		}

		string ToDotnetFallbackLanguage (PlatformCulture platCulture)
		{
			var dotnetLanguage = platCulture.LanguageCode;	// use the first part of the dash-separated identifier by default ("zh-Hans" => "zh"...)

			switch (platCulture.LanguageCode) {
			case "gsw":
				dotnetLanguage = "de-CH";	// German (Switzerland) ~ closest supported fallback language.
				break;
			}
			return dotnetLanguage;
		}
	}
}
