// Stand-in for the ObservableCollections library (no registry serves it): the interfaces that the
// callers hold its collections and views by.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ObservableCollections;

/// <summary>A collection that raises <see cref="CollectionChanged"/> under <see cref="SyncRoot"/> on every change.</summary>
public interface IObservableCollection<T> : IReadOnlyCollection<T>
{
    object SyncRoot { get; }

    event NotifyCollectionChangedEventHandler<T> CollectionChanged;

    /// <summary>A live view of the collection, each item projected through <paramref name="transform"/>.</summary>
    ISynchronizedView<T, TView> CreateView<TView>(Func<T, TView> transform);
}

public interface IReadOnlyObservableDictionary<TKey, TValue>
    : IReadOnlyDictionary<TKey, TValue>, IObservableCollection<KeyValuePair<TKey, TValue>>
{
}

/// <summary>
/// A live, filterable projection of a collection: it holds the source items that pass the filter, in
/// source order, and raises <see cref="ViewChanged"/> as they come and go.
/// </summary>
public interface ISynchronizedView<T, TView> : IReadOnlyCollection<TView>, IDisposable
{
    object SyncRoot { get; }

    event NotifyCollectionChangedEventHandler<(T Value, TView View)> ViewChanged;

    void AttachFilter(Func<T, bool> filter);
}

/// <summary>A view as a list that bindings follow through <see cref="INotifyCollectionChanged"/>.</summary>
public interface INotifyCollectionChangedSynchronizedViewList<TView> : IReadOnlyList<TView>, INotifyCollectionChanged, IDisposable
{
}
