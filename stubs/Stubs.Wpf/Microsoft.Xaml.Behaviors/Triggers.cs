// Stand-in for Microsoft.Xaml.Behaviors (the XAML behaviors library; no registry serves it here): triggers
// that run their actions when an event of the element they are attached to is raised.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>Runs an action when its trigger fires.</summary>
    public abstract class TriggerAction : Freezable
    {
        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            if (AssociatedObject != null)
                Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public sealed class TriggerActionCollection : AttachedCollection<TriggerAction>
    {
        internal TriggerActionCollection(DependencyObject owner) : base(owner, (a, o) => a.Attach(o), a => a.Detach())
        {
        }
    }

    /// <summary>Fires its actions, in order, for an element that it is attached to.</summary>
    public abstract class TriggerBase : Freezable
    {
        private DependencyObject _associatedObject;
        private TriggerActionCollection _actions;

        public DependencyObject AssociatedObject => _associatedObject;

        public TriggerActionCollection Actions => _actions ??= new TriggerActionCollection(_associatedObject);

        internal void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
            if (_actions != null)
            {
                // Actions added before the trigger was attached follow it to its element.
                var added = _actions.ToArray();
                _actions = null;
                foreach (var action in added)
                    Actions.Add(action);
            }
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            _actions?.Clear();
            _associatedObject = null;
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions.ToArray())
                action.CallInvoke(parameter);
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>Fires when the named event of its element is raised; the event's arguments are the parameter.</summary>
    public class EventTrigger : TriggerBase
    {
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger()
        {
        }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; set; } = "Loaded";

        protected override void OnAttached()
        {
            _event = AssociatedObject.GetType().GetEvent(EventName)
                     ?? throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {EventName}.");
            var invoke = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, invoke);
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching()
        {
            _event?.RemoveEventHandler(AssociatedObject, _handler);
            _event = null;
        }

        private void OnEvent(object sender, EventArgs eventArgs) => InvokeActions(eventArgs);
    }

    /// <summary>Fires when its key is pressed while its element has keyboard focus.</summary>
    public class KeyTrigger : TriggerBase
    {
        public Key Key { get; set; }

        public ModifierKeys Modifiers { get; set; }

        protected override void OnAttached()
        {
            if (AssociatedObject is UIElement element)
                element.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject is UIElement element)
                element.KeyDown -= OnKeyDown;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key && Keyboard.Modifiers == Modifiers)
                InvokeActions(e);
        }
    }
}
