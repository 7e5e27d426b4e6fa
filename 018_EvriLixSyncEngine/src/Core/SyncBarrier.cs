using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts.SyncEngine;

namespace EvriLix.SyncEngine.Core;

internal sealed class SyncBarrier : ISyncBarrier
{
    private readonly ILogger<SyncBarrier> _logger;
    private readonly ConcurrentDictionary<SyncBarrierPoint, BarrierEntry> _barriers = [];

    public SyncBarrier(ILogger<SyncBarrier> logger)
    {
        _logger = logger;
    }

    // At most one armed point per SyncBarrierPoint: arming the same point again replaces
    // the previous entry.
    public TaskCompletionSource Arm(SyncBarrierPoint point)
    {
        // Continuations run asynchronously so that completing either source never runs the
        // awaiting test or pipeline code inline on the signalling thread.
        var barrier = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var reached = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _barriers[point] = new(barrier, reached);
        return barrier;
    }

    // The first reach consumes the armed entry, signals the test that the pipeline is parked
    // and waits for the release; later reaches of the same point pass straight through.
    public async Task CheckAsync(SyncBarrierPoint point, CancellationToken ct = default)
    {
        // TryRemove makes the first reach consume the entry atomically; concurrent reaches of the
        // same point cannot both park.
        if (!_barriers.TryRemove(point, out var entry))
        {
            return;
        }

        _logger.LogTrace("[BARRIER] Reached {Point}", point);

        entry.Reached.TrySetResult();
        // Cancelling ct ends only this wait; the entry is already removed, so the point stays
        // disarmed.
        await entry.Barrier.Task.WaitAsync(ct).ConfigureAwait(false);

        _logger.LogTrace("[BARRIER] Released {Point}", point);
    }

    // Lets a test wait until the pipeline has parked at the named point.
    public Task WaitForReachedAsync(SyncBarrierPoint point, CancellationToken ct = default)
    {
        // If the point was never armed or was already consumed, this returns at once rather than
        // waiting.
        if (_barriers.TryGetValue(point, out var entry))
        {
            return entry.Reached.Task.WaitAsync(ct);
        }
        return Task.CompletedTask;
    }

    private sealed record BarrierEntry(TaskCompletionSource Barrier, TaskCompletionSource Reached);
}
