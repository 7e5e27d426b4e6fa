/*
 * Exposes an R3 tick stream whose gap before each tick is recomputed from advancing state.
 */
using R3;
using System;
using System.Threading;

namespace EvriLix.Shared.Reactive;

public static class NlObservable
{
    /// <summary>
    /// Each subscription runs its own timer starting from the given state.
    /// </summary>
    public static Observable<Unit> VariableInterval<TState>(
        TState state,
        Func<TState, TState> updateState,
        Func<TState, TimeSpan> periodSelector,
        TimeProvider timeProvider,
        CancellationToken cancellationToken = default)
        => new VariableTimer<TState>(state, updateState, periodSelector, timeProvider, cancellationToken);
}
