// Stand-in for the ObservableCollections library (no registry serves it): a list that raises its
// changes, written from the callers' use of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ObservableCollections;

public class ObservableList<T> : IList<T>, IReadOnlyList<T>, IObservableCollection<T>
{
    private readonly List<T> _items = new();

    public object SyncRoot { get; } = new();

    public event NotifyCollectionChangedEventHandler<T> CollectionChanged;

    public int Count
    {
        get { lock (SyncRoot) return _items.Count; }
    }

    public bool IsReadOnly => false;

    public T this[int index]
    {
        get { lock (SyncRoot) return _items[index]; }
        set
        {
            lock (SyncRoot)
            {
                T old = _items[index];
                _items[index] = value;
                Raise(NotifyCollectionChangedEventArgs<T>.Replace(value, old, index));
            }
        }
    }

    public void Add(T item) => Insert(Count, item);

    public void AddRange(IEnumerable<T> items)
    {
        T[] added = items.ToArray();
        if (added.Length == 0)
        {
            return;
        }

        lock (SyncRoot)
        {
            int index = _items.Count;
            _items.AddRange(added);
            Raise(NotifyCollectionChangedEventArgs<T>.Add(added, index));
        }
    }

    public void Insert(int index, T item)
    {
        lock (SyncRoot)
        {
            _items.Insert(index, item);
            Raise(NotifyCollectionChangedEventArgs<T>.Add([item], index));
        }
    }

    public void InsertRange(int index, IEnumerable<T> items)
    {
        T[] added = items.ToArray();
        if (added.Length == 0)
        {
            return;
        }

        lock (SyncRoot)
        {
            _items.InsertRange(index, added);
            Raise(NotifyCollectionChangedEventArgs<T>.Add(added, index));
        }
    }

    public void RemoveRange(int index, int count)
    {
        lock (SyncRoot)
        {
            T[] removed = _items.GetRange(index, count).ToArray();
            _items.RemoveRange(index, count);
            Raise(NotifyCollectionChangedEventArgs<T>.Remove(removed, index));
        }
    }

    public bool Remove(T item)
    {
        lock (SyncRoot)
        {
            int index = _items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }
    }

    public void RemoveAt(int index)
    {
        lock (SyncRoot)
        {
            T old = _items[index];
            _items.RemoveAt(index);
            Raise(NotifyCollectionChangedEventArgs<T>.Remove([old], index));
        }
    }

    public void Clear()
    {
        lock (SyncRoot)
        {
            _items.Clear();
            Raise(NotifyCollectionChangedEventArgs<T>.Reset(isClear: true));
        }
    }

    public int IndexOf(T item)
    {
        lock (SyncRoot) return _items.IndexOf(item);
    }

    public bool Contains(T item) => IndexOf(item) >= 0;

    public void CopyTo(T[] array, int arrayIndex)
    {
        lock (SyncRoot) _items.CopyTo(array, arrayIndex);
    }

    public ISynchronizedView<T, TView> CreateView<TView>(Func<T, TView> transform) => new SynchronizedView<T, TView>(this, transform);

    /// <summary>Enumerates a copy taken under the lock, so writers on other threads don't break it.</summary>
    public IEnumerator<T> GetEnumerator()
    {
        T[] snapshot;
        lock (SyncRoot) snapshot = _items.ToArray();
        return ((IEnumerable<T>)snapshot).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private void Raise(in NotifyCollectionChangedEventArgs<T> args) => CollectionChanged?.Invoke(args);
}

/// <summary>A list used as a queue: items go in at the end and the oldest leave from the front.</summary>
public class ObservableRingBuffer<T> : ObservableList<T>
{
    public void AddLast(T item) => Add(item);

    public void AddLastRange(IEnumerable<T> items) => AddRange(items);

    public T RemoveFirst()
    {
        lock (SyncRoot)
        {
            T first = this[0];
            RemoveAt(0);
            return first;
        }
    }
}
