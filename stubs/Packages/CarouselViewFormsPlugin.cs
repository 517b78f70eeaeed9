// Stand-in for the CarouselView.FormsPlugin package (shared part; its Android renderer is in the Android
// stand-in). The package's control is Xamarin.Forms 5's own CarouselView (items, template, position).
namespace CarouselView.FormsPlugin.Abstractions
{
    /// <summary>A view that shows its items one at a time and swipes between them.</summary>
    public class CarouselViewControl : Xamarin.Forms.CarouselView
    {
    }
}
