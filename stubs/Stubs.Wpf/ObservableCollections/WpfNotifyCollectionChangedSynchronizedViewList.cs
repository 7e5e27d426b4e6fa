// Stand-in for the ObservableCollections library's WPF half (no registry serves it): a view as a
// list that WPF bindings follow, written from the callers' use of it.
using System.Windows.Threading;

namespace ObservableCollections;

/// <summary>
/// A bindable list for WPF: one item per change event, as WPF's collection views require. Given a
/// dispatcher, each change is posted to it in order; without one it is raised on the changing thread
/// under the list's SyncRoot (for BindingOperations.EnableCollectionSynchronization).
/// </summary>
public abstract class WpfNotifyCollectionChangedSynchronizedViewList<TView> : NotifyCollectionChangedSynchronizedViewList<TView>
{
    protected WpfNotifyCollectionChangedSynchronizedViewList(Dispatcher dispatcher)
        : base(dispatcher is null ? null : action => dispatcher.BeginInvoke(action))
    {
    }
}

/// <summary>Follows a view made for it alone, and disposes that view with itself.</summary>
public sealed class WpfNonFilteredSynchronizedViewList<T, TView> : WpfNotifyCollectionChangedSynchronizedViewList<TView>
{
    public WpfNonFilteredSynchronizedViewList(ISynchronizedView<T, TView> view, bool isReadOnly, Dispatcher dispatcher = null)
        : base(dispatcher) => Follow(view, ownsView: true);
}

/// <summary>Follows a view that its owner keeps (and may filter); disposing the list leaves the view.</summary>
public sealed class WpfFiltableSynchronizedViewList<T, TView> : WpfNotifyCollectionChangedSynchronizedViewList<TView>
{
    public WpfFiltableSynchronizedViewList(ISynchronizedView<T, TView> view, bool isReadOnly, Dispatcher dispatcher = null)
        : base(dispatcher) => Follow(view, ownsView: false);
}
