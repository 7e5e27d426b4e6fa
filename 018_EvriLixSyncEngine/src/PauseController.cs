using System.Threading;
using R3;

namespace EvriLix.SyncEngine;

// Holds pause reasons and publishes the union of the held set. Only the reasons in
// HoldMask can be held; Release clears whatever reasons it is given.
internal sealed class PauseController : IPauseController
{
    private const PauseReason HoldMask =
        PauseReason.ManualPause |
        PauseReason.QuotaExceeded;
    // The holdable reasons are named rather than inverted, so a reason added later is not
    // held by accident.
    private readonly Lock _lock = new();
    private readonly BehaviorSubject<PauseReason> _holds = new(PauseReason.None);
    private PauseReason _reasons;

    public Observable<PauseReason> Holds => _holds;

    public void Hold(PauseReason reason)
    {
        // Reasons outside HoldMask are dropped silently, so holding AwaitingConnectivity or
        // Suspended here does nothing.
        var toHold = reason & HoldMask;
        if (toHold == PauseReason.None)
            return;

        PauseReason union;
        using (_lock.EnterScope())
        {
            union = _reasons | toHold;
            // A duplicate hold publishes nothing, so subscribers see only real changes.
            if (union == _reasons)
                return;

            _reasons = union;
        }

        // Published outside the lock to keep subscriber code out of it; two racing callers can
        // therefore publish out of order.
        _holds.OnNext(union);
    }

    public void Release(PauseReason reason)
    {
        PauseReason union;
        using (_lock.EnterScope())
        {
            // Unlike Hold, Release is not masked, so it can clear any bit in the set.
            union = _reasons & ~reason;
            if (union == _reasons)
                return;

            _reasons = union;
        }

        _holds.OnNext(union);
    }
}
