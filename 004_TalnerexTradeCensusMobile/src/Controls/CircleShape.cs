/*
 * Two bindable properties carry the circle's look to the renderer, so both can be set or bound
 * from XAML.
 */
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Controls
{
    /// <summary>
    /// A filled circle of the given size, drawn by the platform renderer.
    /// </summary>
    public class CircleShape : View
    {
        /// <summary>
        /// Defaults to 0 when not set.
        /// </summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(CircleShape), 0d);
        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// Defaults to Color.Default when not set.
        /// </summary>
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(CircleShape), Color.Default);
        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }
    }
}
