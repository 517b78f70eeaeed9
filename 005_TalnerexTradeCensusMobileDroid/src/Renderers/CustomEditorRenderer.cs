/*
 * Renders CustomEditor with the keyboard action key set to Next. Pressing Done, Go or Next runs
 * the element's Command and hides the soft keyboard. Any other action is left to Android's default
 * handling.
 */
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using Talnerex.TradeCensus.Mobile.Controls;
using Talnerex.TradeCensus.Mobile.Droid.Renderers;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEditor), typeof(CustomEditorRenderer))]

namespace Talnerex.TradeCensus.Mobile.Droid.Renderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// Kept from the constructor to look up the InputMethodManager when the keyboard is hidden.
        /// </summary>
        Context _context;

        public CustomEditorRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var control = Control;
                if (control != null)
                {
                    control.ImeOptions = ImeAction.Next;
                    // The handler is added on every OnElementChanged call in which a control
                    // exists.
                    control.EditorAction += ControlOnEditorAction;
                }
            }
        }

        void ControlOnEditorAction(object sender, global::Android.Widget.TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Go || e.ActionId == ImeAction.Next)
            {
                ((CustomEditor)Element)?.Command.Execute(null);
                // Marking the action handled stops Android's default response to it, such as
                // moving focus.
                e.Handled = true;
                //hide the soft keyboard
                var focusView = CrossCurrentActivity.Current.Activity.CurrentFocus;
                // Hides the keyboard only when the current Activity has a focused view, because
                // its window token is needed.
                if (focusView != null)
                {
                    var imm = (InputMethodManager)_context.GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(focusView.WindowToken, 0);
                }
            }
            else
            {
                // Unhandled actions fall through to Android's default behaviour.
                e.Handled = false;
            }
        }
    }
}
