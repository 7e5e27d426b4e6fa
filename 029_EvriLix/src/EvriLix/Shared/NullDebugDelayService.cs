/*
 * Implements both debug-delay contracts with no effect, so callers run without pauses. Every delay
 * completes immediately, and SetDelay and ClearAll store nothing. GetDelay therefore returns zero
 * even after a SetDelay.
 */
using EvriLix.Shared.Contracts;
using R3;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared;

internal sealed class NullDebugDelayService : IDebugDelayService, Contracts.SyncEngine.IDebugDelayService
{
    public Task DelayAsync(DebugDelayPoint point, CancellationToken ct = default) => Task.CompletedTask;
    public void Delay(DebugDelayPoint point, CancellationToken ct = default) { }
    public TimeSpan GetDelay(DebugDelayPoint point) => TimeSpan.Zero;
    public void SetDelay(DebugDelayPoint point, TimeSpan duration) { }
    public void ClearAll() { }

    // The sync engine's copy of the contract, on its own points: the same no-ops.
    public Task DelayAsync(Contracts.SyncEngine.DebugDelayPoint point, CancellationToken ct = default) => Task.CompletedTask;
    public void Delay(Contracts.SyncEngine.DebugDelayPoint point, CancellationToken ct = default) { }
    public TimeSpan GetDelay(Contracts.SyncEngine.DebugDelayPoint point) => TimeSpan.Zero;
    public void SetDelay(Contracts.SyncEngine.DebugDelayPoint point, TimeSpan duration) { }
    /// <summary>
    /// Completes at once without emitting, since no delay ever happens here.
    /// </summary>
    public Observable<DebugDelayEvent> DelayEvents => Observable.Empty<DebugDelayEvent>();
}
