/*
 * Wraps observable collections or existing synchronized views in read-only lists that raise WPF
 * collection-change notifications; the single-argument overload forwards an identity transform to
 * the transforming overload.
 */
using System;
using ObservableCollections;

namespace EvriLix.Shared;

public static class ObservableCollectionExtensions
{
    public static WpfNotifyCollectionChangedSynchronizedViewList<T> ToWpfNotifyCollectionChanged<T>(
        this IObservableCollection<T> collection
    ) => collection.ToWpfNotifyCollectionChanged(static x => x);

    /// <summary>
    /// Creates a new view from the collection with the transform, then wraps it non-filtered.
    /// </summary>
    public static WpfNotifyCollectionChangedSynchronizedViewList<TView> ToWpfNotifyCollectionChanged<T, TView>(
        this IObservableCollection<T> collection,
        Func<T, TView> transform
    ) => new WpfNonFilteredSynchronizedViewList<T, TView>(
        view: collection.CreateView(transform),
        isReadOnly: true
    );

    /// <summary>
    /// Wraps the caller's existing view, using the filterable list type.
    /// </summary>
    public static WpfNotifyCollectionChangedSynchronizedViewList<TView> ToWpfNotifyCollectionChanged<T, TView>(
        this ISynchronizedView<T, TView> view
    ) => new WpfFiltableSynchronizedViewList<T, TView>(
        view: view,
        isReadOnly: true
    );
}
