/*
 * Provides task helpers: wrapping a value in a completed task, and awaiting two to four typed
 * tasks together. Each WhenAll overload routes Task.WhenAll through WithAggregatedException, which
 * reshapes compound failures before the await rethrows, and then reads every result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Core.Extensions.Async;

/// <summary>
/// Task Extension helper classes.
/// </summary>
public static class TaskEx
{
    /// <summary>
    /// Creates a task with the input result.
    /// </summary>
    /// <typeparam name="T">Type of input/output.</typeparam>
    /// <param name="o">Input.</param>
    /// <returns>The expected type from the input.</returns>
    public static Task<T> AsTask<T>(this T o) => Task.FromResult(o);

    /// <summary>
    /// The continuation runs synchronously on the default scheduler, and Unwrap makes the returned
    /// task finish as the replacement task from PropagateExceptions does.
    /// </summary>
    public static Task WithAggregatedException(
        this Task task,
        CancellationToken cancellationToken = default) =>
        task.ContinueWith(
            PropagateExceptions,
            cancellationToken,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default).Unwrap();

    /// <summary>
    /// A flattened aggregate is substituted only for faults holding several exceptions or a nested
    /// aggregate, so awaiting throws the whole aggregate instead of just its first inner exception;
    /// other tasks pass through unchanged.
    /// </summary>
    private static Task PropagateExceptions(Task task) =>
        task.IsFaulted && task.Exception is { } exception &&
        (exception.InnerExceptions.Count > 1 || exception.InnerException is AggregateException)
            ? Task.FromException(exception.Flatten())
            : task;

    public static async Task<(T1? t1, T2? t2)> WhenAll<T1, T2>(Task<T1> t1, Task<T2> t2)
    {
        await Task.WhenAll([t1, t2]).WithAggregatedException();
        // Reading Result cannot block here, because the await above returns only after every task
        // has succeeded.
        return (t1.Result, t2.Result);
    }

    public static async Task<(T1? t1, T2? t2, T3? t3)> WhenAll<T1, T2, T3>(Task<T1> t1, Task<T2> t2, Task<T3> t3)
    {
        await Task.WhenAll([t1, t2, t3]).WithAggregatedException();
        return (t1.Result, t2.Result, t3.Result);
    }

    public static async Task<(T1? t1, T2? t2, T3? t3, T4? t4)> WhenAll<T1, T2, T3, T4>(Task<T1> t1, Task<T2> t2, Task<T3> t3, Task<T4> t4)
    {
        await Task.WhenAll([t1, t2, t3, t4]).WithAggregatedException();
        return (t1.Result, t2.Result, t3.Result, t4.Result);
    }
}
