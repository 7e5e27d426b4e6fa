using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts.SyncEngine;

public interface ISyncEngineManager
{
    Observable<SyncEngineStatus> EngineStatus { get; }

    /// <summary>
    /// Only requests a reset; the reset itself is not awaited here.
    /// </summary>
    void RequestMarkReset();

    Task Start();

    /// <summary>
    /// Pause and Resume return a flag, so callers must check whether the state change took effect.
    /// </summary>
    Task<bool> Pause();

    Task<bool> Resume();

    Task TriggerFullScan();

    /// <summary>
    /// Completes when the engine finishes its current work or the token is cancelled.
    /// </summary>
    Task WaitForFinish(CancellationToken ct);

    /// <summary>
    /// Performs initialization and registration needed before the sync engine can start.
    /// </summary>
    Task Init();
}
