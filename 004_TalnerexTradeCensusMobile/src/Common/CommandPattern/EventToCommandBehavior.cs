/*
 * Lets XAML turn any event of a VisualElement into a command call. On attach, the behavior looks
 * up the event by name through reflection, binds its one private handler to that event's delegate
 * type, and mirrors the element's BindingContext so its own bindable properties bind to the same
 * view model. Detaching undoes both hookups.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Common.CommandPattern
{
    /// <summary>
    /// Runs Command when the named event of the element fires (for example the map's Tapped to TapCommand),
    /// with CommandParameter, else the event args passed through Converter, else the event args themselves.
    /// Bindings of the behavior use the element's BindingContext.
    /// </summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        /// <summary>
        /// Looked up once per type; OnEvent takes both sender and args as object, so one method can
        /// be bound to handler types whose parameters are reference types.
        /// </summary>
        private static readonly MethodInfo HandlerMethod = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));

        private VisualElement _associatedObject;
        private EventInfo _eventInfo;
        private Delegate _eventHandler;

        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null);
        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly BindableProperty ConverterProperty = BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(EventToCommandBehavior), null);
        public IValueConverter Converter
        {
            get { return (IValueConverter)GetValue(ConverterProperty); }
            set { SetValue(ConverterProperty, value); }
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _associatedObject = bindable;
            // Copied now and again on every BindingContextChanged, so bindings such as Command
            // resolve against the element's view model.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;

            // EventName is read only here, so it must be set before the behavior is attached, and
            // a later change does not move the handler; an unknown name throws.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (_eventInfo == null)
            {
                throw new ArgumentException($"EventToCommandBehavior: cannot find an event named '{EventName}'");
            }

            _eventHandler = HandlerMethod.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _eventHandler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            // The null check covers an attach that threw before the event was found.
            _eventInfo?.RemoveEventHandler(bindable, _eventHandler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            _associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _associatedObject.BindingContext;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            if (Command == null)
            {
                return;
            }

            // A non-null CommandParameter wins; otherwise the event args go through Converter
            // (target type object, no parameter or culture) when one is set. For a Tapped event
            // with neither, the command gets the event args object itself.
            var parameter = CommandParameter
                            ?? (Converter != null ? Converter.Convert(eventArgs, typeof(object), null, null) : eventArgs);

            if (Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
