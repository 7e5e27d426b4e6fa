/*
 * Builds a debug view of the sync engine. It mirrors the operation tracker's active operations
 * into a parent/child tree, mirrors its request and waiting lists, and turns the engine status,
 * connectivity, count and cache-update streams into bindable text. Tracker collection changes are
 * caught under the source's SyncRoot and replayed on the main thread through the scheduler, so
 * _byId and _rootOps change only in dispatched actions, apart from Dispose. The parameterless
 * constructor gives empty lists and fixed texts and leaves the tracker and logger null. Dispose
 * unhooks the subscriptions first, then disposes the operation view models and the bound wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.UI.DebugHelpers.Models;
using EvriLix.Shared;
using ObservableCollections;
using R3;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public partial class SyncEngineVisualizerViewModel : IDisposable
{
    /// <summary>
    /// In the full constructor this owns the three tracker collection subscriptions; in the
    /// parameterless one it stays empty.
    /// </summary>
    private readonly CompositeDisposable _activeOperationsSubscriptions;
    private readonly IOperationTracker _operationTracker;
    private readonly ILogger<SyncEngineVisualizerViewModel> _logger;

    public ObservableCollections.INotifyCollectionChangedSynchronizedViewList<OperationViewModel> ActiveOperations { get; }
    public ObservableCollections.INotifyCollectionChangedSynchronizedViewList<PendingOperationViewModel> OperationsRequests { get; }
    public ObservableCollections.INotifyCollectionChangedSynchronizedViewList<PendingOperationViewModel> WaitingOperations { get; }
    public IReadOnlyBindableReactiveProperty<string> EngineStatusText { get; }
    public IReadOnlyBindableReactiveProperty<string> ConnectivityText { get; }
    public IReadOnlyBindableReactiveProperty<string> CountsText { get; }
    public IReadOnlyBindableReactiveProperty<string> CacheUpdateText { get; }

    /// <summary>
    /// Holds every operation view model in the tree, root or child, keyed by operation id. It is
    /// used to find parents and to skip duplicate adds.
    /// </summary>
    private readonly Dictionary<Guid, OperationViewModel> _byId = new();
    /// <summary>
    /// Holds only top-level operations; children hang off their parent view model instead.
    /// </summary>
    private readonly ObservableList<OperationViewModel> _rootOps = new();
    /// <summary>
    /// Defaults to the system clock so the parameterless constructor still has a time source; each
    /// created operation view model receives it.
    /// </summary>
    private TimeProvider _timeProvider = TimeProvider.System;

    /// <summary>
    /// The lists here are fresh and empty and are not tied to any tracker, and _byId and _rootOps
    /// stay unused.
    /// </summary>
    public SyncEngineVisualizerViewModel()
    {
        _activeOperationsSubscriptions = new CompositeDisposable();

        ActiveOperations = new ObservableList<OperationViewModel>().ToNotifyCollectionChangedSlim();
        OperationsRequests = new ObservableList<PendingOperationViewModel>().ToNotifyCollectionChangedSlim();
        WaitingOperations = new ObservableList<PendingOperationViewModel>().ToNotifyCollectionChangedSlim();
        EngineStatusText = new BindableReactiveProperty<string>("Stopped");
        ConnectivityText = new BindableReactiveProperty<string>("Unknown");
        CountsText = new BindableReactiveProperty<string>("Active: 0 | Waiting: 0");
        CacheUpdateText = new BindableReactiveProperty<string>("");
    }

    public SyncEngineVisualizerViewModel(
        IOperationTracker operationTracker,
        ISyncEngineManager syncEngineManager,
        IConnectivityManager connectivityManager,
        IRalveRiaChangesSource changesSource,
        ITimeProvidersSource timeProvidersSource,
        IMainThreadScheduler mainThreadScheduler,
        ILogger<SyncEngineVisualizerViewModel> logger)
    {
        _operationTracker = operationTracker;
        _logger = logger;
        _timeProvider = timeProvidersSource.Default;

        // Queues the action on the main thread without awaiting it, so collection handlers return
        // at once and the returned task is dropped.
        void Dispatch(Action action) => mainThreadScheduler.InvokeAsync(action);

        // Active operations get hand-written handling instead of SynchronizeTo because they are
        // arranged as a tree rather than a flat list.
        var activeSubscription = SubscribeActiveOperations(operationTracker.ActiveOperations, Dispatch);

        var requestsObservableList = new ObservableList<PendingOperationViewModel>();
        var requestsSubscription = operationTracker.OperationsRequests
            .SynchronizeTo(requestsObservableList, PendingOperationViewModel.FromEvent, Dispatch);

        var waitingObservableList = new ObservableList<PendingOperationViewModel>();
        var waitingSubscription = operationTracker.WaitingOperations
            .SynchronizeTo(waitingObservableList, PendingOperationViewModel.FromEvent, Dispatch);

        _activeOperationsSubscriptions = new CompositeDisposable
        {
            activeSubscription,
            requestsSubscription,
            waitingSubscription,
        };

        // The view is built over _rootOps, so only root operations appear as items; children are
        // reached through each view model.
        ActiveOperations = _rootOps.ToWpfNotifyCollectionChanged();
        OperationsRequests = requestsObservableList.ToWpfNotifyCollectionChanged();
        WaitingOperations = waitingObservableList.ToWpfNotifyCollectionChanged();

        EngineStatusText = syncEngineManager.EngineStatus
            .Select(FormatEngineStatus)
            .ToReadOnlyBindableReactiveProperty("Stopped");

        ConnectivityText = connectivityManager.ConnectionState
            .Select(connected => connected ? "Online" : "Offline")
            .ToReadOnlyBindableReactiveProperty("Unknown");

        // Polls every 500 ms, starting at once, instead of reacting to change events. Only
        // operations in Started status count as active, so finished ones still in the list are
        // left out.
        CountsText = R3.Observable.Timer(TimeSpan.Zero, TimeSpan.FromMilliseconds(500))
            .Select(_ =>
            {
                var active = operationTracker.ActiveOperations.Count(op => op.CurrentStatus == OperationStatus.Started);
                var waiting = operationTracker.WaitingOperations.Count;
                return $"Active: {active} | Waiting: {waiting}";
            })
            .ToReadOnlyBindableReactiveProperty("Active: 0 | Waiting: 0");

        // Each cache update event expands to its progress values and then one Finished tick, so a
        // journal appears while progress flows and is dropped when its stream completes. Scan
        // keeps one shared dictionary of the latest total and progress per journal.
        CacheUpdateText = changesSource.CacheUpdatesObservable
            .SelectMany(evt =>
                evt.Progress
                    .Select(p => (evt.JournalId, evt.EntriesCount, p, Finished: false))
                    .Append((evt.JournalId, evt.EntriesCount, 0, Finished: true)))
            .Scan(
                new Dictionary<Guid, (long Total, double Progress)>(),
                (dict, tick) =>
                {
                    // A Finished tick removes the journal; any other tick overwrites that
                    // journal's total and progress, with the last value winning.
                    if (tick.Finished)
                        dict.Remove(tick.JournalId);
                    else
                        dict[tick.JournalId] = (tick.EntriesCount, tick.p);
                    return dict;
                })
            .Select(FormatCacheUpdates)
            .ToReadOnlyBindableReactiveProperty("");
    }

    /// <summary>
    /// The snapshot and the handler hookup happen under SyncRoot, so no change can fall between
    /// them. The initial load is queued before any later event, and AddOperation skips ids it
    /// already holds.
    /// </summary>
    private IDisposable SubscribeActiveOperations(IObservableCollection<BaseOperationInfo> source, Action<Action> dispatch)
    {
        lock (source.SyncRoot)
        {
            var snapshot = source.ToArray();
            void InitialLoad()
            {
                foreach (var info in snapshot)
                    AddOperation(info);
            }

            // Subscribe to changes to keep synchronized
            void OnCollectionChanged(in NotifyCollectionChangedEventArgs<BaseOperationInfo> args)
            {
                switch (args.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        // Items are copied into locals before dispatch because the args are an in
                        // parameter, which a lambda cannot capture.
                        if (args.IsSingleItem)
                        {
                            var info = args.NewItem;
                            dispatch(() => AddOperation(info));
                        }
                        else
                        {
                            var infos = args.NewItems.ToArray();
                            dispatch(() =>
                            {
                                foreach (var info in infos)
                                    AddOperation(info);
                            });
                        }
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        if (args.IsSingleItem)
                        {
                            var info = args.OldItem;
                            dispatch(() => RemoveOperation(info));
                        }
                        else
                        {
                            var infos = args.OldItems.ToArray();
                            dispatch(() =>
                            {
                                foreach (var info in infos)
                                    RemoveOperation(info);
                            });
                        }
                        break;

                    // A replace runs as remove then add, so the old operation's children move up
                    // to its parent and are not reattached to the new one.
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        {
                            var oldInfo = args.OldItem;
                            var newInfo = args.NewItem;
                            dispatch(() =>
                            {
                                RemoveOperation(oldInfo);
                                AddOperation(newInfo);
                            });
                        }
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        // Only a Reset that is a clear empties the tree; other resets change
                        // nothing here.
                        if (args.SortOperation.IsClear)
                        {
                            dispatch(ClearAllOperations);
                        }
                        break;
                }
            }

            source.CollectionChanged += OnCollectionChanged;
            dispatch(InitialLoad);

            return Disposable.Create(() => source.CollectionChanged -= OnCollectionChanged);
        }
    }

    /// <summary>
    /// Duplicate ids are ignored. If the parent id is not yet known, the operation stays a root and
    /// is not moved when the parent arrives later.
    /// </summary>
    private void AddOperation(BaseOperationInfo info)
    {
        if (_byId.ContainsKey(info.OperationId))
            return;

        var vm = OperationViewModel.FromOperation(info, _timeProvider);
        _byId[info.OperationId] = vm;

        // Find parent
        if (info.ParentOperationId is Guid parentId && _byId.TryGetValue(parentId, out var parent))
        {
            vm.ParentVm = parent;
            parent.AddChild(vm);
        }
        else
        {
            _rootOps.Add(vm);
        }
    }

    /// <summary>
    /// Unknown ids are ignored. Children move up one level before the node is removed, so removing
    /// B from A→B→C leaves A→C, and removing a root promotes its children to roots.
    /// </summary>
    private void RemoveOperation(BaseOperationInfo info)
    {
        if (!_byId.Remove(info.OperationId, out var vm))
            return;

        var parent = vm.ParentVm;

        // Reparent children to grandparent
        foreach (var child in vm.ChildrenList.ToArray())
        {
            vm.RemoveChild(child);
            child.ParentVm = parent;
            if (parent is null)
                _rootOps.Add(child);
            else
                parent.AddChild(child);
        }

        // Remove self from parent/root
        if (parent is null)
            _rootOps.Remove(vm);
        else
            parent.RemoveChild(vm);

        vm.Dispose();
    }

    /// <summary>
    /// Disposes every view model, children included, because _byId holds all of them and not just
    /// the roots.
    /// </summary>
    private void ClearAllOperations()
    {
        foreach (var vm in _byId.Values)
        {
            vm.Dispose();
        }

        _byId.Clear();
        _rootOps.Clear();
    }

    /// <summary>
    /// Returns an empty string when no journal is in progress, so the bound text goes blank.
    /// </summary>
    private static string FormatCacheUpdates(Dictionary<Guid, (long Total, double Progress)> updates)
    {
        if (updates.Count == 0)
            return "";

        return "Cache: " + string.Join(", ", updates.Select(kvp =>
        {
            // Progress is scaled by the total and truncated. For example, 0.333 of 300 gives 99.9,
            // shown as 99. The journal id is cut to its first 8 characters.
            var current = (long)(kvp.Value.Progress * kvp.Value.Total);
            return $"{kvp.Key.ToString().Substring(0, 8)}: {current}/{kvp.Value.Total}";
        }));
    }

    /// <summary>
    /// Values with no case here fall back to the enum name.
    /// </summary>
    private static string FormatEngineStatus(SyncEngineStatus status) => status switch
    {
        SyncEngineStatus.Stopped => "Stopped",
        SyncEngineStatus.Started => "Running",
        SyncEngineStatus.PausedByUser => "Paused",
        SyncEngineStatus.PausedDueToConnectivity => "Paused (Offline)",
        _ => status.ToString(),
    };

    [RelayCommand]
    private void ClearFinished()
    {
        // The call is null-conditional because the parameterless constructor leaves the tracker
        // null.
        _operationTracker?.ClearFinished();
    }

    [RelayCommand]
    private void ClearRequests()
    {
        _operationTracker?.ClearRequests();
    }

    [RelayCommand]
    private void DumpHistory()
    {
        // The dump starts from ActiveOperations, which holds the root view models. The same text
        // is logged and copied to the clipboard.
        var dump = OperationViewModel.DumpAll(ActiveOperations);
        _logger?.LogInformation("Operation history dump:\n{Dump}", dump);
        System.Windows.Clipboard.SetText(dump);
    }

    /// <summary>
    /// Subscriptions are dropped first, so the tracker stops queuing new changes before the tree is
    /// torn down.
    /// </summary>
    public void Dispose()
    {
        _activeOperationsSubscriptions.Dispose();

        foreach (var vm in _byId.Values)
        {
            vm.Dispose();
        }

        _byId.Clear();
        _rootOps.Clear();

        // Only the wrappers that implement IDisposable are disposed.
        if (ActiveOperations is IDisposable ariaDispose)
            ariaDispose.Dispose();
        if (OperationsRequests is IDisposable orDispose)
            orDispose.Dispose();
        if (WaitingOperations is IDisposable woDispose)
            woDispose.Dispose();

        EngineStatusText.Dispose();
        ConnectivityText.Dispose();
        CountsText.Dispose();
        CacheUpdateText.Dispose();
    }
}
