/*
 * Implements the variable-interval observable. Each subscription gets a _Timer that holds the
 * observer and the current state and is armed once with the period for the initial state; every
 * tick emits, advances the state and re-arms with the new state's period. With state 1, update x
 * => x + 1 and period x => x seconds, ticks come about 1, 2 and 3 seconds apart. Cancelling the
 * token completes the observer, while disposing the subscription stops ticking without completing.
 */
using EvriLix.Shared.Extensions;
using R3;
using System;
using System.Threading;

namespace EvriLix.Shared.Reactive;

internal sealed class VariableTimer<TState> : Observable<Unit>
{
    private readonly TState _state;
    private readonly Func<TState, TState> _updateState;
    private readonly Func<TState, TimeSpan> _periodSelector;
    private readonly TimeProvider _timeProvider;
    private readonly CancellationToken _cancellationToken;

    public VariableTimer(
        TState state,
        Func<TState, TState> updateState,
        Func<TState, TimeSpan> periodSelector,
        TimeProvider timeProvider,
        CancellationToken cancellationToken)
    {
        _state = state;
        _updateState = updateState;
        _periodSelector = periodSelector;
        _timeProvider = timeProvider;
        _cancellationToken = cancellationToken;
    }

    protected override IDisposable SubscribeCore(Observer<Unit> observer)
    {
        // Each subscription keeps its own current-state field, starting from the constructor's
        // state.
        var state = new _Timer(observer, _state, _updateState, _periodSelector);
        state.Timer = _timeProvider.CreateStoppedTimer(_Timer.PeriodicTimerCallback, state);

        if (_cancellationToken.CanBeCanceled)
        {
            // On an already cancelled token the callback runs immediately, completing the observer
            // and nulling Timer before it is armed.
            state.CancellationTokenRegistration = _cancellationToken.UnsafeRegister(
                static state => ((_Timer)state!).CompleteDispose(),
                state);
        }

        // Null-conditional because that early cancellation may already have disposed the timer.
        state.Timer?.InvokeOnce(_periodSelector.Invoke(_state));

        return state;
    }

    private sealed class _Timer : IDisposable
    {
        public ITimer? Timer { get; set; }

        internal CancellationTokenRegistration CancellationTokenRegistration;

        private readonly Observer<Unit> _observer;
        private TState _state;
        private readonly Func<TState, TState> _updateState;
        private readonly Func<TState, TimeSpan> _periodSelector;

        public _Timer(Observer<Unit> observer, TState state, Func<TState, TState> updateState, Func<TState, TimeSpan> periodSelector)
        {
            _observer = observer;
            _state = state;
            _updateState = updateState;
            _periodSelector = periodSelector;
        }

        // Passing static method group is cached TimerCallback instance
        // https://github.com/dotnet/roslyn/pull/49254
        public static readonly TimerCallback PeriodicTimerCallback = PeriodicTick;

        private static void PeriodicTick(object? state)
        {
            var timer = (_Timer)state!;
            // The per-subscription lock keeps emission, state update and re-arming together.
            lock (timer)
            {
                timer._observer.OnNext(Unit.Default);
                // Advanced after OnNext, so the next delay comes from the new state.
                timer._state = timer._updateState.Invoke(timer._state);

                // Timer is null after Dispose, so a disposed subscription is not re-armed.
                if (timer.Timer is not { } unlockedTimer)
                {
                    return;
                }

                unlockedTimer.InvokeOnce(timer._periodSelector.Invoke(timer._state));
            }
        }

        public void CompleteDispose()
        {
            _observer.OnCompleted();
            Dispose();
        }

        public void Dispose()
        {
            CancellationTokenRegistration.Dispose();
            Timer?.Dispose();
            Timer = null;
        }
    }
}
