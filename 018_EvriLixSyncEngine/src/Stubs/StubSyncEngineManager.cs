/*
 * Engine manager whose calls finish at once without running a sync engine. Tasks complete right
 * away, Pause and Resume report success, and the status stream emits no status.
 */
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts.SyncEngine;
using R3;

namespace EvriLix.SyncEngine.Stubs;

#pragma warning disable 67, 8618, 8603, 1998, 8625, 8762
internal class StubSyncEngineManager : ISyncEngineManager, EvriLix.Shared.Contracts.ISyncEngineManager
{
    /// <summary>
    /// Every read returns a new empty observable, so subscribers get no status value.
    /// </summary>
    public Observable<SyncEngineStatus> EngineStatus => Observable.Empty<SyncEngineStatus>();
    public void RequestMarkReset() { }
    public Task Start() { return Task.CompletedTask; }
    /// <summary>
    /// Pause and Resume return true without changing any state.
    /// </summary>
    public Task<bool> Pause() { return Task.FromResult(true); }
    public Task<bool> Resume() { return Task.FromResult(true); }
    public Task TriggerFullScan() { return Task.CompletedTask; }
    public Task WaitForFinish(CancellationToken ct) { return Task.CompletedTask; }
    public Task Init() { return Task.CompletedTask; }
    /// <summary>
    /// Every caller gets the same shared scope, and disposing it does nothing.
    /// </summary>
    public System.IAsyncDisposable RescanAfterExternalChanges(string reason) { return NoopScope.Instance; }
    public void Shutdown() { }

    /// <summary>
    /// Has no state, so one shared instance serves all callers.
    /// </summary>
    private sealed class NoopScope : System.IAsyncDisposable
    {
        public static readonly NoopScope Instance = new();
        public ValueTask DisposeAsync() { return ValueTask.CompletedTask; }
    }
}
