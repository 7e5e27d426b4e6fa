/*
 * Holds and releases pauses keyed by reason, publishing each hold as an observable.
 */
using EvriLix.SyncEngine.Core.RunState;
using R3;

namespace EvriLix.SyncEngine.Contracts;

internal interface IPauseController
{
    Observable<PauseReason> Holds { get; }

    void Hold(PauseReason reason);

    void Release(PauseReason reason);
}
