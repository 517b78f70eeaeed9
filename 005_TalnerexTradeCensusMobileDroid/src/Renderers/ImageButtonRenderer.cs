/*
 * Renders the app's ImageButton as a native Android ImageButton. Its StateListDrawable background
 * shows TappedImage when the button is pressed or focused, and DefaultImage otherwise. Both images
 * are resolved from file names to drawable resource ids. A click invokes the element's command.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Talnerex.TradeCensus.Mobile.Controls;
using Talnerex.TradeCensus.Mobile.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ImageButton = Talnerex.TradeCensus.Mobile.Controls.ImageButton;

[assembly: ExportRenderer(typeof(ImageButton), typeof(ImageButtonRenderer))]
namespace Talnerex.TradeCensus.Mobile.Droid.Renderers
{
    public class ImageButtonRenderer : ViewRenderer<ImageButton, global::Android.Widget.ImageButton>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
        {
            base.OnElementChanged(e);

            // The native button is built only once, the first time an element arrives without an
            // existing control.
            if (Control == null)
            {
                string resourceType = "drawable";

                var buttonImage = new global::Android.Widget.ImageButton(Context);
                var states = new StateListDrawable();

                // The file extension is dropped before the lookup, so "button_tap.png" is looked
                // up as the drawable "button_tap". A result of 0 means no such resource, and that
                // state is skipped.
                var backgroundTappedDrawable = Resources.GetIdentifier(Path.GetFileNameWithoutExtension(Element.TappedImage), resourceType, Context.PackageName);
                if (backgroundTappedDrawable > 0)
                {
                    states.AddState(new int[] { Android.Resource.Attribute.StatePressed }, Resources.GetDrawable(backgroundTappedDrawable));
                    states.AddState(new int[] { Android.Resource.Attribute.StateFocused }, Resources.GetDrawable(backgroundTappedDrawable));
                }


                var backgroundDefaultDrawable = Resources.GetIdentifier(Path.GetFileNameWithoutExtension(Element.DefaultImage), resourceType, Context.PackageName);
                if (backgroundDefaultDrawable > 0)
                {
                    // An empty state set matches every state. StateListDrawable uses the first
                    // entry that matches, so this default must be added after the pressed and
                    // focused entries or it would hide them.
                    states.AddState(new int[] { }, Resources.GetDrawable(backgroundDefaultDrawable));
                }

                buttonImage.SetBackground(states);

                buttonImage.Click += CustomImage_ButtonClick;


                SetNativeControl(buttonImage);
            }
        }

        /// <summary>
        /// Forwards every native click to the element's InvokeCommand.
        /// </summary>
        void CustomImage_ButtonClick(object sender, EventArgs e)
        {
            Element.InvokeCommand();
        }
    }
}
