// Stand-in for Microsoft.Xaml.Behaviors (the XAML behaviors library; no registry serves it here): the behavior base
// classes that the project's behaviors derive from, and the triggers attached to an element through
// Interaction.GetTriggers, written from the callers' use of them.
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>Something attached to one element: it follows that element's events while attached.</summary>
    public abstract class Behavior : Freezable
    {
        private readonly Type _associatedType;

        protected Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObjectBase { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObjectBase)
                return;
            if (AssociatedObjectBase != null)
                throw new InvalidOperationException("A behavior can be attached to one element only.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} attaches to {_associatedType.Name} only.");

            AssociatedObjectBase = dependencyObject;
            if (dependencyObject != null)
                OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObjectBase == null)
                return;
            OnDetaching();
            AssociatedObjectBase = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected T AssociatedObject => (T)AssociatedObjectBase;
    }

    /// <summary>Attaches each item to the owner element as it is added, and detaches it as it is removed.</summary>
    public class AttachedCollection<TItem> : Collection<TItem>
    {
        private readonly DependencyObject _owner;
        private readonly Action<TItem, DependencyObject> _attach;
        private readonly Action<TItem> _detach;

        internal AttachedCollection(DependencyObject owner, Action<TItem, DependencyObject> attach, Action<TItem> detach)
        {
            _owner = owner;
            _attach = attach;
            _detach = detach;
        }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            if (_owner != null)
                _attach(item, _owner);
        }

        protected override void SetItem(int index, TItem item)
        {
            if (_owner != null)
                _detach(this[index]);
            base.SetItem(index, item);
            if (_owner != null)
                _attach(item, _owner);
        }

        protected override void RemoveItem(int index)
        {
            if (_owner != null)
                _detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            if (_owner != null)
                foreach (var item in this)
                    _detach(item);
            base.ClearItems();
        }
    }

    public sealed class TriggerCollection : AttachedCollection<TriggerBase>
    {
        internal TriggerCollection(DependencyObject owner) : base(owner, (t, o) => t.Attach(o), t => t.Detach())
        {
        }
    }

    /// <summary>The triggers of an element, created on first use.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj.GetValue(TriggersProperty) is not TriggerCollection triggers)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}
