// Stand-in for the ObservableCollections library (no registry serves it): the live, filtered view
// that CreateView returns, written from the callers' use of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ObservableCollections;

internal sealed class SynchronizedView<T, TView> : ISynchronizedView<T, TView>
{
    private readonly IObservableCollection<T> _source;
    private readonly Func<T, TView> _transform;
    // One entry per source item, in source order; Visible marks those that pass the filter.
    private readonly List<(T Value, TView View, bool Visible)> _entries = new();
    private Func<T, bool> _filter = static _ => true;

    public SynchronizedView(IObservableCollection<T> source, Func<T, TView> transform)
    {
        _source = source;
        _transform = transform;
        lock (source.SyncRoot)
        {
            foreach (T item in source)
            {
                _entries.Add(Entry(item));
            }

            source.CollectionChanged += OnSourceChanged;
        }
    }

    public object SyncRoot => _source.SyncRoot;

    public event NotifyCollectionChangedEventHandler<(T Value, TView View)> ViewChanged;

    public int Count
    {
        get { lock (SyncRoot) return _entries.Count(e => e.Visible); }
    }

    public void AttachFilter(Func<T, bool> filter)
    {
        lock (SyncRoot)
        {
            _filter = filter;
            for (int i = 0; i < _entries.Count; i++)
            {
                _entries[i] = _entries[i] with { Visible = filter(_entries[i].Value) };
            }

            Raise(NotifyCollectionChangedEventArgs<(T, TView)>.Reset(isClear: false));
        }
    }

    public IEnumerator<TView> GetEnumerator()
    {
        TView[] snapshot;
        lock (SyncRoot) snapshot = _entries.Where(e => e.Visible).Select(e => e.View).ToArray();
        return ((IEnumerable<TView>)snapshot).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose() => _source.CollectionChanged -= OnSourceChanged;

    private void OnSourceChanged(in NotifyCollectionChangedEventArgs<T> args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                int at = args.NewStartingIndex < 0 ? _entries.Count : args.NewStartingIndex;
                foreach (T item in args.NewItems)
                {
                    Insert(at++, Entry(item));
                }
                break;

            case NotifyCollectionChangedAction.Remove:
                foreach (T item in args.OldItems)
                {
                    RemoveAt(args.OldStartingIndex < 0 ? IndexOf(item) : args.OldStartingIndex);
                }
                break;

            case NotifyCollectionChangedAction.Replace:
                int index = args.OldStartingIndex < 0 ? IndexOf(args.OldItem) : args.OldStartingIndex;
                var old = _entries[index];
                var now = Entry(args.NewItem);
                if (old.Visible && now.Visible)
                {
                    _entries[index] = now;
                    Raise(NotifyCollectionChangedEventArgs<(T, TView)>.Replace((now.Value, now.View), (old.Value, old.View), VisibleIndex(index)));
                }
                else
                {
                    // An item that crosses the filter leaves or enters the view.
                    RemoveAt(index);
                    Insert(index, now);
                }
                break;

            case NotifyCollectionChangedAction.Reset:
                _entries.Clear();
                foreach (T item in _source)
                {
                    _entries.Add(Entry(item));
                }

                Raise(NotifyCollectionChangedEventArgs<(T, TView)>.Reset(args.SortOperation.IsClear));
                break;
        }
    }

    private (T Value, TView View, bool Visible) Entry(T item) => (item, _transform(item), _filter(item));

    private int IndexOf(T item) => _entries.FindIndex(e => EqualityComparer<T>.Default.Equals(e.Value, item));

    private int VisibleIndex(int index) => _entries.Take(index).Count(e => e.Visible);

    private void Insert(int index, (T Value, TView View, bool Visible) entry)
    {
        _entries.Insert(index, entry);
        if (entry.Visible)
        {
            Raise(NotifyCollectionChangedEventArgs<(T, TView)>.Add([(entry.Value, entry.View)], VisibleIndex(index)));
        }
    }

    private void RemoveAt(int index)
    {
        var entry = _entries[index];
        _entries.RemoveAt(index);
        if (entry.Visible)
        {
            Raise(NotifyCollectionChangedEventArgs<(T, TView)>.Remove([(entry.Value, entry.View)], VisibleIndex(index)));
        }
    }

    private void Raise(in NotifyCollectionChangedEventArgs<(T, TView)> args) => ViewChanged?.Invoke(args);
}
