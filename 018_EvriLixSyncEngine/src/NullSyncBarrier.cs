using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;

namespace EvriLix.SyncEngine;

/// <summary>
/// No-op sync barrier for production: <see cref="Arm"/>'s source never reaches Set, the
/// check awaits return immediately, and no state is tracked, so production code never
/// encounters a leftover barrier.
/// </summary>
internal sealed class NullSyncBarrier : ISyncBarrier
{
    /// <summary>
    /// Each call returns a fresh, unset source that nothing keeps, so no barrier survives between
    /// calls.
    /// </summary>
    public TaskCompletionSource Arm(SyncBarrierPoint point) => new();

    /// <summary>
    /// Completes at once, so callers never block on a barrier point.
    /// </summary>
    public Task CheckAsync(SyncBarrierPoint point, CancellationToken ct = default) => Task.CompletedTask;

    public Task WaitForReachedAsync(SyncBarrierPoint point, CancellationToken ct = default) => Task.CompletedTask;
}
