/*
 * Wraps values in completed tasks and awaits typed tasks together. The tuple WhenAll overloads
 * pass Task.WhenAll through WithAggregatedException, so when several tasks fail the caller sees an
 * AggregateException of all the failures rather than only the first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;

namespace EvriLix.Shared.Core;

public static class TaskEx
{
    public static Task<T> AsTask<T>(this T o)
    {
        return Task.FromResult(o);
    }

    public static Task WithAggregatedException(this Task task, CancellationToken cancellationToken = default)
    {
        // The check runs inline as the task completes, and Unwrap makes the returned inner task
        // the one that is awaited.
        return task.ContinueWith(PropagateExceptions, cancellationToken, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default).Unwrap();
    }

    /// <summary>
    /// Make sure an aggregated exception is thrown in case more than one exceptions are thrown inside <see cref="Task"/>.
    /// </summary>
    private static Task PropagateExceptions(Task task)
    {
        // A single plain failure returns the task itself, so await rethrows that exception
        // unchanged.
        if (task.IsFaulted && (task.Exception?.InnerExceptions.Count > 1 || task.Exception?.InnerException is AggregateException))
            return Task.FromException(task.Exception.Flatten());

        return task;
    }

    public static async Task<(T1, T2)> WhenAll<T1, T2>(Task<T1> t1, Task<T2> t2)
    {
        Task[] ts = [t1, t2];

        await Task.WhenAll(ts).WithAggregatedException();

        // Result cannot block here: the await above completes only after every task has succeeded.
        return (t1.Result, t2.Result);
    }

    public static async Task<(T1, T2, T3)> WhenAll<T1, T2, T3>(Task<T1> t1, Task<T2> t2, Task<T3> t3)
    {
        Task[] ts = [t1, t2, t3];

        await Task.WhenAll(ts).WithAggregatedException();

        return (t1.Result, t2.Result, t3.Result);
    }

    public static async Task<(T1, T2, T3, T4)> WhenAll<T1, T2, T3, T4>(Task<T1> t1, Task<T2> t2, Task<T3> t3, Task<T4> t4)
    {
        Task[] ts = [t1, t2, t3, t4];

        await Task.WhenAll(ts).WithAggregatedException();

        return (t1.Result, t2.Result, t3.Result, t4.Result);
    }
}
