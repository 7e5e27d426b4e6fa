using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;

namespace EvriLix.SyncEngine;

internal class StubSyncEngineManager : ISyncEngineManager
{
    /// <summary>
    /// Subscribers get no status values: R3's empty observable completes as soon as it is
    /// subscribed.
    /// </summary>
    public R3.Observable<SyncEngineStatus> EngineStatus => R3.Observable.Empty<SyncEngineStatus>();

    public void RequestMarkReset() { }
    /// <summary>
    /// The returned scope does nothing when disposed, so callers can wrap a rescan in await using
    /// without any effect.
    /// </summary>
    public IAsyncDisposable RescanAfterExternalChanges(string reason) => NoopScope.Instance;

    public Task Start() => Task.CompletedTask;
    /// <summary>
    /// Pause and Resume always report success although nothing is paused or resumed.
    /// </summary>
    public Task<bool> Pause() => Task.FromResult(true);

    public Task<bool> Resume() => Task.FromResult(true);

    public Task TriggerFullScan() => Task.CompletedTask;
    public Task WaitForFinish(CancellationToken ct) => Task.CompletedTask;

    public Task Init() => Task.CompletedTask;

    public void Shutdown() { }

    private sealed class NoopScope : IAsyncDisposable
    {
        /// <summary>
        /// One shared instance serves every caller, because the scope holds no state.
        /// </summary>
        public static readonly NoopScope Instance = new();
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}

internal class StubOperationTracker : IOperationTracker, IOperationDebugSink
{
    /// <summary>
    /// These lists start empty and stay empty, because the Record and Clear methods below never
    /// touch them.
    /// </summary>
    public IObservableCollection<BaseOperationInfo> ActiveOperations { get; } = new ObservableList<BaseOperationInfo>();

    public IObservableCollection<QueuedOperationInfo> OperationsRequests { get; } = new ObservableList<QueuedOperationInfo>();
    public IObservableCollection<QueuedOperationInfo> WaitingOperations { get; } = new ObservableList<QueuedOperationInfo>();

    public void ClearFinished() { }
    public void ClearRequests() { }
    public DispatcherKnobs ReadDispatcherKnobs() => DispatcherKnobs.None;

    public void RecordRequested(QueuedOperationInfo request) { }

    public void RecordStarted(QueuedOperationInfo request, BaseOperationInfo operation) { }

    public void ClearWaiting() { }
}
