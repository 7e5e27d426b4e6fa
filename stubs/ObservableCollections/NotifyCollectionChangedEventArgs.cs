// Stand-in for the ObservableCollections library (no registry serves it): the change events that
// its collections raise, written from the callers' use of them.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ObservableCollections;

public delegate void NotifyCollectionChangedEventHandler<T>(in NotifyCollectionChangedEventArgs<T> e);

/// <summary>What a reset did; <see cref="IsClear"/> is set when the collection was cleared.</summary>
public readonly struct SortOperation
{
    public bool IsClear { get; init; }
}

/// <summary>One change of a collection: the items added or removed and where (-1 where a collection has no order).</summary>
public readonly struct NotifyCollectionChangedEventArgs<T>
{
    private static readonly T[] None = [];

    private NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, T[] newItems, T[] oldItems, int newStartingIndex, int oldStartingIndex, bool isClear)
    {
        Action = action;
        NewItems = newItems;
        OldItems = oldItems;
        NewStartingIndex = newStartingIndex;
        OldStartingIndex = oldStartingIndex;
        SortOperation = new SortOperation { IsClear = isClear };
    }

    public NotifyCollectionChangedAction Action { get; }
    public IReadOnlyList<T> NewItems { get; }
    public IReadOnlyList<T> OldItems { get; }
    public int NewStartingIndex { get; }
    public int OldStartingIndex { get; }
    public SortOperation SortOperation { get; }

    public bool IsSingleItem => Action == NotifyCollectionChangedAction.Replace || NewItems.Count + OldItems.Count == 1;
    public T NewItem => NewItems.Count > 0 ? NewItems[0] : default;
    public T OldItem => OldItems.Count > 0 ? OldItems[0] : default;

    public static NotifyCollectionChangedEventArgs<T> Add(T[] items, int index) =>
        new(NotifyCollectionChangedAction.Add, items, None, index, -1, false);

    public static NotifyCollectionChangedEventArgs<T> Remove(T[] items, int index) =>
        new(NotifyCollectionChangedAction.Remove, None, items, -1, index, false);

    public static NotifyCollectionChangedEventArgs<T> Replace(T newItem, T oldItem, int index) =>
        new(NotifyCollectionChangedAction.Replace, [newItem], [oldItem], index, index, false);

    public static NotifyCollectionChangedEventArgs<T> Reset(bool isClear) =>
        new(NotifyCollectionChangedAction.Reset, None, None, -1, -1, isClear);
}
