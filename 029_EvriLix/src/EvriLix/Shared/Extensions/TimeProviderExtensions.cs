namespace EvriLix.Shared.Extensions;

internal static class TimeProviderExtensions
{
    /// <summary>
    /// Creates a timer that is configured to not emit any events and needs to be triggered manually.
    ///
    /// This trick does not violate the contract for using <see cref="TimeProvider" />.
    ///
    /// Usage:
    /// <code>
    /// var timer = timeProvider.CreateStoppedTimer(static _ => { ... });
    /// 
    /// timer.InvokeOnce(TimeSpan.FromSeconds(10));
    /// timer.RestartImmediately();
    /// 
    /// timer.Stop() 
    /// </code>
    /// </summary>
    public static ITimer CreateStoppedTimer(
        this TimeProvider timeProvider,
        TimerCallback timerCallback,
        object? state)
    {
        // An infinite due time and period mean the callback never fires until Change is called, so
        // the timer starts idle.
        return timeProvider.CreateTimer(timerCallback, state, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Immediately invokes <see cref="TimerCallback"/> after a stopped timer.
    /// </summary>
    public static void RestartImmediately(this ITimer timer)
    {
        // A zero due time with an infinite period fires the callback once, as soon as the timer
        // can run it, and never repeats.
        timer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Invokes <see cref="TimerCallback"/> after the specified <see cref="TimeSpan"/>
    /// and then stops the timer.
    ///
    /// Note: this does not stop past timer callbacks.
    /// </summary>
    public static void InvokeOnce(this ITimer timer, TimeSpan dueTime)
    {
        timer.Change(
            dueTime: dueTime,
            period: Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Immediately stops the timer and callback.
    ///
    /// NOTE:
    ///     * Does not stop past invokations.
    ///     * Does not clean up the timer itself.
    /// </summary>
    public static void Stop(this ITimer timer)
    {
        // An infinite due time cancels any pending firing, but a callback already running
        // continues to completion.
        timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }
}
