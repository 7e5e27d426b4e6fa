using System;
using System.Threading;
using R3;

namespace EvriLix.Shared;

public static class NlObservable
{
    /// <summary>
    /// Variable-interval tick per <paramref name="periodSelector"/>, using <paramref name="timeProvider"/>
    /// and clean <see cref="IObserver{T}.OnCompleted()">OnCompleted</see> on cancel.
    /// </summary>
    /// <param name="state">Initial state.</param>
    /// <param name="updateState">Updates the state between ticks.</param>
    /// <param name="periodSelector">Returns the interval for the next tick.</param>
    public static Observable<Unit> VariableInterval<TState>(
        TState state,
        Func<TState, TState> updateState,
        Func<TState, TimeSpan> periodSelector,
        TimeProvider timeProvider,
        CancellationToken cancellationToken = default
    ) => new VariableTimer<TState>(state, updateState, periodSelector, timeProvider, cancellationToken);
}

// Copied from VariableTimer<TState> in R3.TimeProvider/VariableTimer.cs and adjusted to the time provider abstractions.
// https://github.com/Cysharp/R3/blob/d694f8f292bcfabda99c71e83a28c5ab0b005825/R3.TimeProvider/VariableTimer.cs
internal sealed class VariableTimer<TState>(
    TState state,
    Func<TState, TState> updateState,
    Func<TState, TimeSpan> periodSelector,
    TimeProvider timeProvider,
    CancellationToken cancellationToken
) : Observable<Unit>
{
    protected override IDisposable SubscribeCore(Observer<Unit> observer)
    {
        var thisState = new _Timer(observer, state, updateState, periodSelector);
        // Created stopped, so nothing fires before the registration and Timer are set. The first
        // tick is armed at the end.
        thisState.Timer = timeProvider.CreateStoppedTimer(_Timer.PeriodicTimerCallback, thisState);

        if (cancellationToken.CanBeCanceled)
        {
            thisState.CancellationTokenRegistration = cancellationToken.UnsafeRegister(static state =>
            {
                ((_Timer)state!).CompleteDispose();
            }, thisState);
        }

        // The first wait comes from the initial state, and updateState first runs after a tick.
        // With state 1, doubling, and seconds as the period, ticks land at 1s, 3s and 7s.
        thisState.Timer?.InvokeOnce(periodSelector(state));

        // Disposing this stops ticking without completing the observer. Only cancellation
        // completes it.
        return thisState;
    }

    private sealed class _Timer : IDisposable
    {
        private readonly Observer<Unit> observer;
        private TState state;
        private readonly Func<TState, TState> updateState;
        private readonly Func<TState, TimeSpan> periodSelector;

        public _Timer(
            Observer<Unit> observer,
            TState state,
            Func<TState, TState> updateState,
            Func<TState, TimeSpan> periodSelector
        )
        {
            this.observer = observer;
            this.state = state;
            this.updateState = updateState;
            this.periodSelector = periodSelector;
        }

        /// <summary>Stops ticking, completes the observer, and disposes.</summary>
        public void CompleteDispose()
        {
            observer.OnCompleted();
            Dispose();
        }

        public readonly static TimerCallback PeriodicTimerCallback = PeriodicTick;
        public CancellationTokenRegistration CancellationTokenRegistration;

        public ITimer? Timer { get; set; }

        private static void PeriodicTick(object? state)
        {
            var self = (_Timer)state!;
            lock (self) // because there is no guarantee that periodSelector and onNext is exclusive on PeriodicTick...
            {
                // The next period is armed only after OnNext returns, so a slow observer delays
                // later ticks instead of overlapping them.
                self.observer.OnNext(default);

                TimeSpan nextPeriod;
                try
                {
                    // update next state
                    self.state = self.updateState(self.state);
                    nextPeriod = self.periodSelector(self.state);
                }
                catch (Exception ex)
                {
                    // If updateState or periodSelector throws, the sequence ends with that error
                    // and no tick is armed.
                    self.FailDispose(ex);
                    return;
                }

                // Timer may already be null here if Dispose ran during this tick. Then nothing
                // more is armed.
                self.Timer?.InvokeOnce(nextPeriod);
            }
        }

        /// <summary>Stops ticking and reports the failure to the observer as an error.</summary>
        private void FailDispose(Exception exception)
        {
            observer.OnCompleted(exception);
            Dispose();
        }

        public void Dispose()
        {
            CancellationTokenRegistration.Dispose();
            Timer?.Dispose();
            // Cleared so that any later tick finds no timer and stops rescheduling.
            Timer = null;
        }
    }
}
