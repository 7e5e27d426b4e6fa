using EvriLix.Shared.Contracts.SyncEngine;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.SyncEngine.Core;

/// <summary>
/// No-op sync barrier, so handlers can inject ISyncBarrier unconditionally.
/// </summary>
internal sealed class NullSyncBarrier : ISyncBarrier
{
    /// <summary>
    /// A fresh source that no check ever awaits, so arming never blocks a handler.
    /// </summary>
    public TaskCompletionSource Arm(SyncBarrierPoint point) => new();

    public Task CheckAsync(SyncBarrierPoint point, CancellationToken ct = default) => Task.CompletedTask;

    public Task WaitForReachedAsync(SyncBarrierPoint point, CancellationToken ct = default) => Task.CompletedTask;
}
