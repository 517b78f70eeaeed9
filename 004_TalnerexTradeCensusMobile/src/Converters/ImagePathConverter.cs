using System;
using System.Globalization;
using Talnerex.TradeCensus.Mobile.Common;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Converters
{
    /// <summary>
    /// Turns the image name given as ConverterParameter (without ".png") into the platform's image source.
    /// </summary>
    public class ImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter == null ? null : ImageSource.FromFile(ImagePathHelper.GetImagePath($"{parameter}.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
