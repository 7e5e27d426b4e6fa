// Stand-in for WpfDispatcherTimeProvider of R3Extensions.WPF (no registry serves it): a TimeProvider whose
// timers call back on the given WPF Dispatcher at the given priority, so R3 timers on it run on the UI thread.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace R3;

public class WpfDispatcherTimeProvider : TimeProvider
{
    private readonly DispatcherPriority _priority;
    private readonly Dispatcher _dispatcher;

    public WpfDispatcherTimeProvider(DispatcherPriority priority, Dispatcher dispatcher)
    {
        _priority = priority;
        _dispatcher = dispatcher;
    }

    public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period)
    {
        var timer = new DispatcherTimerAdapter(callback, state, new DispatcherTimer(_priority, _dispatcher));
        timer.Change(dueTime, period);
        return timer;
    }

    private sealed class DispatcherTimerAdapter : ITimer
    {
        private readonly TimerCallback _callback;
        private readonly object? _state;
        private readonly DispatcherTimer _timer;
        private TimeSpan _period;

        public DispatcherTimerAdapter(TimerCallback callback, object? state, DispatcherTimer timer)
        {
            _callback = callback;
            _state = state;
            _timer = timer;
            _timer.Tick += OnTick;
        }

        private void OnTick(object? sender, EventArgs e)
        {
            // After the first tick at dueTime the timer repeats every period, or stops if it has none.
            if (_period <= TimeSpan.Zero)
                _timer.Stop();
            else
                _timer.Interval = _period;
            _callback(_state);
        }

        public bool Change(TimeSpan dueTime, TimeSpan period)
        {
            _timer.Stop();
            _period = period;
            if (dueTime == Timeout.InfiniteTimeSpan)
                return true;
            _timer.Interval = dueTime;
            _timer.Start();
            return true;
        }

        public void Dispose() => _timer.Stop();

        public ValueTask DisposeAsync()
        {
            Dispose();
            return ValueTask.CompletedTask;
        }
    }
}
