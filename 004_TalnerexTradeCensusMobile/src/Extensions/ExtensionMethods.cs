/*
 * Helpers for trimming strings and for reading an optional enum value from the configuration
 * service.
 */
using Talnerex.SEM.Platform;
using System;

namespace Talnerex.TradeCensus.Mobile.Extensions
{
    public static class ExtensionMethods
    {
        public static string LimitStringLength(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Longer strings are cut to the first maxLength characters, so "Warehouse" with
            // maxLength 4 gives "Ware"; null and empty are returned unchanged.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        public static T? GetEnumFromConfiguration<T>(this IConfigurationService configurationService,
            string enumName) where T : struct
        {

            var hasEnum = configurationService.HasConfiguration(enumName);

            // A missing key yields null rather than a default enum member.
            if (!hasEnum)
            {
                return null;
            }

            var enumConfig = configurationService.GetConfiguration(enumName);

            // Enum.Parse is case-sensitive here and throws if the stored text names no member of
            // T.
            var outcomeEnum = (T) Enum.Parse(typeof(T), enumConfig.ToString());

            return outcomeEnum;
        }
    }
}
