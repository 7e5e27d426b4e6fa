// Stand-in for the ObservableCollections library (no registry serves it): a view as a list that
// bindings follow, written from the callers' use of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ObservableCollections;

/// <summary>
/// Holds a copy of a view's items and follows the view's changes, one item per event. Each change is
/// applied through the dispatch action given (in place when there is none), in the order the view
/// raised them, under the view's <see cref="ICollection.SyncRoot"/>.
/// </summary>
public abstract class NotifyCollectionChangedSynchronizedViewList<TView> : INotifyCollectionChangedSynchronizedViewList<TView>, IList
{
    private readonly List<TView> _items = new();
    private readonly Action<Action> _dispatch;
    private object _syncRoot = new();
    private Action _detach;

    protected NotifyCollectionChangedSynchronizedViewList(Action<Action> dispatch) => _dispatch = dispatch ?? (static action => action());

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public int Count
    {
        get { lock (_syncRoot) return _items.Count; }
    }

    public TView this[int index]
    {
        get { lock (_syncRoot) return _items[index]; }
    }

    protected void Follow<T>(ISynchronizedView<T, TView> view, bool ownsView)
    {
        _syncRoot = view.SyncRoot;
        lock (view.SyncRoot)
        {
            _items.AddRange(view);
            NotifyCollectionChangedEventHandler<(T Value, TView View)> handler = OnViewChanged;
            view.ViewChanged += handler;
            _detach = () =>
            {
                view.ViewChanged -= handler;
                if (ownsView)
                {
                    view.Dispose();
                }
            };
        }

        void OnViewChanged(in NotifyCollectionChangedEventArgs<(T Value, TView View)> e)
        {
            NotifyCollectionChangedAction action = e.Action;
            TView[] newItems = e.NewItems.Select(x => x.View).ToArray();
            TView[] oldItems = e.OldItems.Select(x => x.View).ToArray();
            int newIndex = e.NewStartingIndex, oldIndex = e.OldStartingIndex;
            // A reset is taken from the view as it stands now, not when the dispatched change runs.
            TView[] reset = action == NotifyCollectionChangedAction.Reset ? view.ToArray() : null;
            _dispatch(() => Apply(action, newItems, newIndex, oldItems, oldIndex, reset));
        }
    }

    private void Apply(NotifyCollectionChangedAction action, TView[] newItems, int newIndex, TView[] oldItems, int oldIndex, TView[] reset)
    {
        lock (_syncRoot)
        {
            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TView item in newItems)
                    {
                        _items.Insert(newIndex, item);
                        Raise(new NotifyCollectionChangedEventArgs(action, item, newIndex++));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (TView item in oldItems)
                    {
                        _items.RemoveAt(oldIndex);
                        Raise(new NotifyCollectionChangedEventArgs(action, item, oldIndex));
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    _items[newIndex] = newItems[0];
                    Raise(new NotifyCollectionChangedEventArgs(action, newItems[0], oldItems[0], newIndex));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    _items.Clear();
                    _items.AddRange(reset);
                    Raise(new NotifyCollectionChangedEventArgs(action));
                    break;
            }
        }
    }

    private void Raise(NotifyCollectionChangedEventArgs args) => CollectionChanged?.Invoke(this, args);

    public void Dispose() => _detach?.Invoke();

    public IEnumerator<TView> GetEnumerator()
    {
        TView[] snapshot;
        lock (_syncRoot) snapshot = _items.ToArray();
        return ((IEnumerable<TView>)snapshot).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    // The list is read-only to bindings: changes come from the view alone.
    bool IList.IsReadOnly => true;
    bool IList.IsFixedSize => false;
    bool ICollection.IsSynchronized => true;
    object ICollection.SyncRoot => _syncRoot;
    object IList.this[int index] { get => this[index]; set => throw new NotSupportedException(); }
    int IList.Add(object value) => throw new NotSupportedException();
    void IList.Clear() => throw new NotSupportedException();
    void IList.Insert(int index, object value) => throw new NotSupportedException();
    void IList.Remove(object value) => throw new NotSupportedException();
    void IList.RemoveAt(int index) => throw new NotSupportedException();
    bool IList.Contains(object value) => value is TView item && ((IList)this).IndexOf(item) >= 0;

    int IList.IndexOf(object value)
    {
        lock (_syncRoot) return value is TView item ? _items.IndexOf(item) : -1;
    }

    void ICollection.CopyTo(Array array, int index)
    {
        lock (_syncRoot) ((ICollection)_items).CopyTo(array, index);
    }
}

internal sealed class SynchronizedViewList<T, TView> : NotifyCollectionChangedSynchronizedViewList<TView>
{
    public SynchronizedViewList(ISynchronizedView<T, TView> view, bool ownsView) : base(null) => Follow(view, ownsView);
}

public static class SynchronizedViewListExtensions
{
    /// <summary>A bindable list of the collection's items; disposing it lets go of the collection.</summary>
    public static INotifyCollectionChangedSynchronizedViewList<T> ToNotifyCollectionChanged<T>(this IObservableCollection<T> collection) =>
        new SynchronizedViewList<T, T>(collection.CreateView(static x => x), ownsView: true);

    /// <summary>The same list as <see cref="ToNotifyCollectionChanged{T}"/>: every change already comes one item at a time.</summary>
    public static INotifyCollectionChangedSynchronizedViewList<T> ToNotifyCollectionChangedSlim<T>(this IObservableCollection<T> collection) =>
        collection.ToNotifyCollectionChanged();
}
