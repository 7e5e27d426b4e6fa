// Stand-in for the ObservableCollections library (no registry serves it): a dictionary that raises
// its changes (with index -1: it has no order), written from the callers' use of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ObservableCollections;

public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyObservableDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> _items = new();

    public object SyncRoot { get; } = new();

    public event NotifyCollectionChangedEventHandler<KeyValuePair<TKey, TValue>> CollectionChanged;

    public int Count
    {
        get { lock (SyncRoot) return _items.Count; }
    }

    public bool IsReadOnly => false;

    public TValue this[TKey key]
    {
        get { lock (SyncRoot) return _items[key]; }
        set
        {
            lock (SyncRoot)
            {
                var item = new KeyValuePair<TKey, TValue>(key, value);
                if (_items.TryGetValue(key, out TValue old))
                {
                    _items[key] = value;
                    Raise(NotifyCollectionChangedEventArgs<KeyValuePair<TKey, TValue>>.Replace(item, new(key, old), -1));
                }
                else
                {
                    _items.Add(key, value);
                    Raise(NotifyCollectionChangedEventArgs<KeyValuePair<TKey, TValue>>.Add([item], -1));
                }
            }
        }
    }

    public ICollection<TKey> Keys
    {
        get { lock (SyncRoot) return _items.Keys.ToArray(); }
    }

    public ICollection<TValue> Values
    {
        get { lock (SyncRoot) return _items.Values.ToArray(); }
    }

    IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;

    IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;

    public void Add(TKey key, TValue value)
    {
        lock (SyncRoot)
        {
            _items.Add(key, value);
            Raise(NotifyCollectionChangedEventArgs<KeyValuePair<TKey, TValue>>.Add([new(key, value)], -1));
        }
    }

    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

    public bool Remove(TKey key)
    {
        lock (SyncRoot)
        {
            if (!_items.Remove(key, out TValue old))
            {
                return false;
            }

            Raise(NotifyCollectionChangedEventArgs<KeyValuePair<TKey, TValue>>.Remove([new(key, old)], -1));
            return true;
        }
    }

    public bool Remove(KeyValuePair<TKey, TValue> item)
    {
        lock (SyncRoot)
        {
            return Contains(item) && Remove(item.Key);
        }
    }

    public void Clear()
    {
        lock (SyncRoot)
        {
            _items.Clear();
            Raise(NotifyCollectionChangedEventArgs<KeyValuePair<TKey, TValue>>.Reset(isClear: true));
        }
    }

    public bool ContainsKey(TKey key)
    {
        lock (SyncRoot) return _items.ContainsKey(key);
    }

    public bool Contains(KeyValuePair<TKey, TValue> item)
    {
        lock (SyncRoot) return ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        lock (SyncRoot) return _items.TryGetValue(key, out value);
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
        lock (SyncRoot) ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);
    }

    public ISynchronizedView<KeyValuePair<TKey, TValue>, TView> CreateView<TView>(Func<KeyValuePair<TKey, TValue>, TView> transform) =>
        new SynchronizedView<KeyValuePair<TKey, TValue>, TView>(this, transform);

    /// <summary>Enumerates a copy taken under the lock, so writers on other threads don't break it.</summary>
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        KeyValuePair<TKey, TValue>[] snapshot;
        lock (SyncRoot) snapshot = _items.ToArray();
        return ((IEnumerable<KeyValuePair<TKey, TValue>>)snapshot).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private void Raise(in NotifyCollectionChangedEventArgs<KeyValuePair<TKey, TValue>> args) => CollectionChanged?.Invoke(args);
}
