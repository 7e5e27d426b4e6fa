/*
 * Controls a sync engine's lifecycle and publishes its status as an observable. Pause and Resume
 * return a bool, and RescanAfterExternalChanges returns an async-disposable handle.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface ISyncEngineManager
{
    Observable<SyncEngineStatus> EngineStatus { get; }

    IAsyncDisposable RescanAfterExternalChanges(string reason);

    void RequestMarkReset();

    Task Start();

    Task<bool> Pause();

    Task<bool> Resume();

    Task TriggerFullScan();

    Task WaitForFinish(CancellationToken ct);

    Task Init();

    void Shutdown();
}
