/*
 * Renders CircleShape as a FrameLayout whose Circle drawable background is sized to a square of
 * the element's Size and tinted with its FillColor. The native view is built once, when the first
 * element arrives.
 */
using System;
using Android.Widget;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Controls;
using Talnerex.TradeCensus.Mobile.Droid;
using Talnerex.TradeCensus.Mobile.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CircleShape), typeof(CircleShapeRenderer))]

namespace Talnerex.TradeCensus.Mobile.Droid.Renderers
{
    public class CircleShapeRenderer : ViewRenderer<CircleShape, Android.Views.View>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<CircleShape> e)
        {
            base.OnElementChanged(e);

            if (Control == null && e.NewElement != null)
            {
                // A Size of zero or less throws ArgumentException and no control is created.
                if (e.NewElement.Size <= 0)
                {
                    throw new ArgumentException(Constants.SizeLargerThanZero);
                }
                var layout = new FrameLayout(Forms.Context);
                layout.SetBackgroundResource(Resource.Drawable.Circle);

                // Size is cast to int for both width and height, so 40.9 becomes 40 pixels.
                var param = new FrameLayout.LayoutParams((int)e.NewElement.Size, (int)e.NewElement.Size);
                layout.LayoutParameters = param;

                // The cast with as yields null if the Circle background is not a GradientDrawable,
                // and SetColor then throws a NullReferenceException.
                var gd = layout.Background as Android.Graphics.Drawables.GradientDrawable;
                gd.SetColor(e.NewElement.FillColor.ToAndroid());

                layout.Background = gd;                
                SetNativeControl(layout);                
            }
        }
    }
}
