/*
 * Two view behaviors. The base keeps its own BindingContext equal to the view's, so bindings
 * declared on the behavior resolve against the page model. The subclass hooks a named event by
 * reflection and runs a bound command when that event fires.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalriZa.Behaviors
{
    /// <summary>
    /// A behavior whose bindings follow the binding context of the view it is attached to.
    /// </summary>
    public class BindableBehavior<T> : Behavior<T> where T : VisualElement
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            // Copied at attach time and again on every change, because a Forms behavior does not
            // inherit the view's binding context on its own.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            // Unsubscribing before clearing AssociatedObject means the handler never runs with a
            // null AssociatedObject, and the view drops its reference to this behavior.
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject.BindingContext;
        }
    }

    /// <summary>
    /// Runs Command when the view raises the event named by EventName.
    /// </summary>
    public class EventToCommandBehavior : BindableBehavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private EventInfo _event;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // EventName is read only here, so it must be set before the behavior is attached;
            // changing it later does not move the handler. An unknown name throws.
            _event = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException("EventToCommandBehavior: no event " + EventName + " on " + bindable.GetType().Name);
            // The private OnEvent is bound as a delegate of the event's own handler type. This
            // works for any event whose arguments derive from EventArgs, e.g. ListView.ItemTapped
            // with ItemTappedEventArgs.
            _handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // _event is null when no event was found, and then there is nothing to remove.
            _event?.RemoveEventHandler(bindable, _handler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // The event's arguments are dropped; the command is both checked and run with a null
            // parameter.
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
