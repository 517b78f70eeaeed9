// Stands in for the renderer bases of Xamarin.Forms.Platform.Android that 005 derives from:
// VisualElementRenderer, ViewRenderer, EditorRenderer and CellRenderer/ViewCellRenderer.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// This stub's interface has only SetElement; the Xamarin.Forms one also has members such as
    /// the element, the view, measuring and the element-changed event.
    /// </summary>
    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        /// <summary>
        /// Only the new element is kept here, unlike Xamarin.Forms, whose arguments also carry the
        /// old element.
        /// </summary>
        public ElementChangedEventArgs(TElement newElement)
        {
            NewElement = newElement;
        }

        public TElement NewElement { get; }
    }

    /// <summary>A native view group bound to one Forms element; it follows the element's property changes.</summary>
    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        /// <summary>
        /// A wrong element type throws InvalidCastException from the cast here, while Xamarin.Forms
        /// checks the type and throws ArgumentException.
        /// </summary>
        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    /// <summary>A renderer whose element is shown by one native control.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
#pragma warning disable CS0618
        protected ViewRenderer() : base(Forms.Context)
#pragma warning restore CS0618
        {
        }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// This stub only stores the control, unlike Xamarin.Forms, which also adds the control to
        /// the renderer as a child view.
        /// </summary>
        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    /// <summary>An editor shown by an edit text whose text goes both ways.</summary>
    public abstract class EditorRendererBase<TControl> : ViewRenderer<Editor, TControl> where TControl : EditText
    {
        protected EditorRendererBase(Context context) : base(context)
        {
        }

        protected abstract TControl CreateNativeControl();

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
            {
                return;
            }
            if (Control == null)
            {
                var control = CreateNativeControl();
                SetNativeControl(control);
                control.TextChanged += (sender, args) =>
                {
                    if (Element != null && Element.Text != args.Text)
                    {
                        ((IElementController)Element).SetValueFromRenderer(Editor.TextProperty, args.Text);
                    }
                };
            }
            Control.Text = Element.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Editor.TextProperty.PropertyName && Control != null && Control.Text != (Element.Text ?? string.Empty))
            {
                Control.Text = Element.Text;
            }
            base.OnElementPropertyChanged(sender, e);
        }
    }

    public class EditorRenderer : EditorRendererBase<FormsEditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    /// <summary>
    /// The renderer of list cells. This device shows list items from the Forms cells themselves,
    /// so no native cell view is made.
    /// </summary>
    public class CellRenderer : IRegisterable
    {
    }

    public class ViewCellRenderer : CellRenderer
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
        }
    }

    public static class ViewExtensions
    {
        public static void SetBackground(this AView view, Drawable drawable)
        {
            view.Background = drawable;
        }
    }
}
