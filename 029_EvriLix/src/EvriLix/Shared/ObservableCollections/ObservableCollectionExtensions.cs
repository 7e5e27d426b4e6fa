/*
 * Builds WPF change-notifying lists for binding. A plain observable collection gets a new view,
 * optionally transformed, wrapped in a non-filtered list. An existing synchronized view is wrapped
 * in the filterable list type instead.
 */
using ObservableCollections;

namespace EvriLix.Shared.ObservableCollections;

public static class ObservableCollectionExtensions
{
    public static WpfNotifyCollectionChangedSynchronizedViewList<T> ToWpfNotifyCollectionChanged<T>(this IObservableCollection<T> collection)
    {
        // This identity overload passes x => x to the transforming overload, so T and TView are
        // the same type.
        return ToWpfNotifyCollectionChanged<T, T>(collection, x => x);
    }

    public static WpfNotifyCollectionChangedSynchronizedViewList<TView> ToWpfNotifyCollectionChanged<T, TView>(this IObservableCollection<T> collection, Func<T, TView> transform)
    {
        return new WpfNonFilteredSynchronizedViewList<T, TView>(
            collection.CreateView(transform),
            true,
            null
        );
    }

    public static WpfNotifyCollectionChangedSynchronizedViewList<TView> ToWpfNotifyCollectionChanged<T, TView>(this ISynchronizedView<T, TView> view)
    {
        // The caller's own view is wrapped here rather than a new one being created.
        return new WpfFiltableSynchronizedViewList<T, TView>(
            view,
            true,
            null
        );
    }
}
