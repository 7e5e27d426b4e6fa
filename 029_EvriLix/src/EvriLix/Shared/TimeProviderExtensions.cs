/*
 * Wraps ITimer.Change so timers act as one-shot timers: created stopped, fired once now or after a
 * delay, or stopped. Every call passes an infinite period, so no timer repeats.
 */
namespace EvriLix.Shared;

public static class TimeProviderExtensions
{
    public static ITimer CreateStoppedTimer(
        this TimeProvider timeProvider, TimerCallback timerCallback, object? state
    ) =>
        timeProvider.CreateTimer(timerCallback, state, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

    public static void RestartImmediately(this ITimer timer) => timer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);

    public static void InvokeOnce(this ITimer timer, TimeSpan dueTime) => timer.Change(dueTime, Timeout.InfiniteTimeSpan);

    public static void Stop(this ITimer timer) => timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
}
