/*
 * Inverts a bound boolean in both directions, treating null and any non-bool value as false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Converters
{
    /// <summary>
    /// Negates a boolean, both ways.
    /// </summary>
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: true gives false, false gives true, and null or a string gives true,
            // because the type test fails first.
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
