using EvriLix.SyncEngine.Contracts;
using R3;

namespace EvriLix.SyncEngine.Core.RunState;

/// <summary>
/// Holds the merged <see cref="PauseReason"/> hold set and republishes it on every CHANGE (grant or
/// release) via an R3 <see cref="BehaviorSubject{T}"/>, so each new subscriber replays the latest
/// state. No-op grants and releases are suppressed.
/// </summary>
internal sealed class PauseController : IPauseController
{
    /// <summary>
    /// Only these two reasons can be held here; Hold drops any other bits, so Suspended or
    /// AwaitingConnectivity never enter this set.
    /// </summary>
    private const PauseReason HoldMask = PauseReason.ManualPause | PauseReason.QuotaExceeded;

    private readonly Lock _lock = new();
    private readonly BehaviorSubject<PauseReason> _holds = new(PauseReason.None);
    private PauseReason _reasons;

    public Observable<PauseReason> Holds => _holds;

    public void Hold(PauseReason reason)
    {
        var flag = reason & HoldMask;
        if (flag == PauseReason.None) return;

        PauseReason next;
        using (_lock.EnterScope())
        {
            next = _reasons | flag;
            // Skipping an unchanged set keeps subscribers from seeing duplicate publishes.
            if (next == _reasons) return;
            _reasons = next;
        }

        // Publishing happens outside the lock so subscriber callbacks never run while the lock is
        // held.
        _holds.OnNext(next);
    }

    public void Release(PauseReason reason)
    {
        PauseReason next;
        using (_lock.EnterScope())
        {
            // Release clears any bits passed, not only the held mask; releasing a reason that is
            // not held is a no-op.
            next = _reasons & ~reason;
            if (next == _reasons) return;
            _reasons = next;
        }

        _holds.OnNext(next);
    }
}
