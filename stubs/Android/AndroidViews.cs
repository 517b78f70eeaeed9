// Stands in for Mono.Android's Android.Views, Android.Views.InputMethods, Android.Text and
// Android.Widget: the views 005's renderers build, with their click and editor-action events.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views.InputMethods;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>The window token of the activity the view lives in.</summary>
        public IBinder WindowToken => (Context as Android.App.Activity)?.WindowToken;

        public event EventHandler Click;

        public void SetBackgroundResource(int resid)
        {
#pragma warning disable CS0618
            Background = resid == 0 ? null : Resources.GetDrawable(resid);
#pragma warning restore CS0618
        }

        /// <summary>Calls the click listener, as a tap on the view does.</summary>
        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>A view's size; sizes are not laid out on this device's text screen.</summary>
        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Go = 2,
        Next = 5,
        Done = 6,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
    }

    /// <summary>The soft keyboard; this device types without one, so it is never shown.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        public bool HideSoftInputFromWindow(IBinder windowToken, [Android.Runtime.GeneratedEnum] HideSoftInputFlags flags) => false;
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the new text; Mono.Android's version also gives the start, before and after
        /// counts of the change.
        /// </summary>
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ImageButton : View
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public ImeAction ImeOptions { get; set; }

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(_text));
            }
        }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>Runs an editor action, as the keyboard's action key does.</summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            // Only raises the event; with no handler, Android's TextView itself moves focus on
            // Next and closes the keyboard on Done, and neither happens here. The event's key
            // argument is always null.
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, object e)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }

            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }
}
