using System.Numerics;
using System.Runtime.CompilerServices;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Extensions;

/// <summary>
/// Rx-style operators built on R3 for batching, throttling and error-reporting subscriptions.
/// </summary>
public static class ReactiveExtensions
{
    /// <summary>
    /// Buffers items from the source while a previously submitted batch is being processed,
    /// then submits all accumulated unique items when the current batch finishes.
    /// </summary>
    public static Observable<TResult> AccumulateUniqueWhileProcessing<T, TResult>(
        this Observable<T> source,
        Func<T[], Task<TResult>> processor,
        IEqualityComparer<T>? comparer = null
    )
    {
        return Observable.Create<TResult>(observer =>
            {
                var gate = new object();
                // A null comparer yields the default equality comparer, so duplicates that arrive
                // while a batch is running collapse into one item.
                var buffer = new HashSet<T>(comparer!);
                // A completed task means no loop is running; every item or completion that sees
                // this starts ProcessNext under the gate, so only one loop runs at a time.
                var processingTask = Task.CompletedTask;
                var isSourceCompleted = false;

                async Task ProcessNext()
                {
                    while (true)
                    {
                        T[] batch;

                        lock (gate)
                        {
                            // Completion is signalled only once the buffer is empty, so items
                            // buffered before the source completed are still processed and
                            // emitted.
                            if (buffer.Count == 0)
                            {
                                if (isSourceCompleted)
                                {
                                    observer.OnCompleted();
                                }

                                // Marked finished under the gate, so an item or completion that
                                // comes before this task ends starts a new loop.
                                processingTask = Task.CompletedTask;
                                break;
                            }

                            batch = buffer.ToArray();
                            buffer.Clear();
                        }

                        try
                        {
                            // The processor runs outside the lock, so new items can be buffered
                            // while it awaits.
                            TResult result = await processor(batch);
                            observer.OnNext(result);
                        }
                        catch (Exception ex)
                        {
                            // After a processor failure the failed batch stays lost; the loop goes
                            // on with the items buffered meanwhile, so they and completion are not
                            // stranded.
                            observer.OnErrorResume(ex);
                            continue;
                        }
                    }
                }

                var disposable = source.Subscribe(
                    item =>
                    {
                        lock (gate)
                        {
                            buffer.Add(item);
                            if (processingTask.IsCompleted)
                            {
                                processingTask = ProcessNext();
                            }
                        }
                    },
                    observer.OnErrorResume,
                    result =>
                    {
                        lock (gate)
                        {
                            isSourceCompleted = true;
                            if (processingTask.IsCompleted)
                            {
                                processingTask = ProcessNext();
                            }
                        }
                    }
                );

                // Only the source subscription is disposed; a running processor task is neither
                // cancelled nor awaited.
                return new CompositeDisposable(disposable);
            }
        );
    }

    /// <summary>
    /// Calls the input function for each incoming value, and drops all new incoming values until previous operation is still running.
    /// </summary>
    /// <param name="startWith">Value to emit only before initial execution.</param>
    /// <param name="function">Function to invoke with ResponseKey as input.</param>
    /// <returns>Operation response observable with ResponseKey, can be subscribed to for result.</returns>
    public static Observable<TResult> ExhaustMap<TSource, TResult>(
        this Observable<TSource> source,
        TResult startWith,
        Func<TSource, ValueTask<TResult>> function
    )
    {
        // Scan keeps the last started task with a counter; an item arriving while that task runs
        // returns the same tuple, so DistinctUntilChanged drops it and that item is never
        // processed.
        return source
            .Scan(
                (Task: Task.FromResult(startWith), Index: 0),
                (previous, item) =>
                {
                    if (previous.Task.IsCompleted)
                    {
                        // The counter makes each started task a new value even when function hands
                        // back an identical completed task instance.
                        return (Task: function(item).AsTask(), previous.Index + 1);
                    }

                    return previous;
                }
            )
            .DistinctUntilChanged()
            .SelectAwait(
                static (e, _) => new ValueTask<TResult>(e.Task),
                cancelOnCompleted: false
            );
    }

    public static Observable<Unit> ExhaustMap<TSource>(
        this Observable<TSource> source,
        Func<TSource, ValueTask> function,
        bool configureAwait = true
    )
    {
        return source
            .Scan(
                (Task: Task.CompletedTask, Index: 0),
                (previous, item) =>
                {
                    if (previous.Task.IsCompleted)
                    {
                        return (Task: function(item).AsTask(), previous.Index + 1);
                    }

                    return previous;
                }
            )
            .DistinctUntilChanged()
            .SelectAwait(
                (e, _) => new ValueTask(e.Task),
                configureAwait: configureAwait
            );
    }

    /// <summary>
    /// Buffers the source Observable values until the source Observable completes or the boundaries Observable notifies or the specified count is reached.
    /// THIS IS NOT THE SAME AS An R3 BufferByBoundaryOrCount operator. This one works like the Bufferwhile.
    /// </summary>
    public static Observable<TSource[]> BufferByBoundaryOrCount<TSource, TBoundary>(
        this Observable<TSource> source,
        Observable<TBoundary> bufferBoundaries,
        int count
    )
    {
        return Observable.Create<TSource[]>(observer =>
        {
            var gate = new object();
            // The list is sized to count, and a batch is flushed exactly when it reaches count, so
            // no batch is ever longer than count.
            var currentBuffer = new List<TSource>(count);

            void InvokeBufferAndReset()
            {
                // Empty buffers are never emitted, so a boundary tick with no items produces
                // nothing.
                if (currentBuffer.Count > 0)
                {
                    var result = currentBuffer.ToArray();
                    currentBuffer.Clear();
                    observer.OnNext(result);
                }
            }

            var disposable = source.Subscribe(
                item =>
                {
                    lock (gate)
                    {
                        currentBuffer.Add(item);
                        if (currentBuffer.Count == count)
                        {
                            InvokeBufferAndReset();
                        }
                    }
                },
                observer.OnErrorResume,
                _ =>
                {
                    lock (gate)
                    {
                        // Leftover items are flushed before completion so none are lost.
                        InvokeBufferAndReset();
                        observer.OnCompleted();
                    }
                }
            );

            var boundaryDisposable = bufferBoundaries.Subscribe(
                _ =>
                {
                    lock (gate)
                    {
                        InvokeBufferAndReset();
                    }
                },
                observer.OnErrorResume,
                result =>
                {
                    lock (gate)
                    {
                        // Leftover items are flushed before completion so none are lost.
                        InvokeBufferAndReset();
                        observer.OnCompleted(result);
                    }
                }
            );

            return new CompositeDisposable(disposable, boundaryDisposable);
        });
    }

    /// <summary>
    /// Buffers the source Observable values into unique items until the source Observable completes, the boundaries Observable notifies, or the specified count is reached.
    ///
    /// Very similar to <see cref="BufferByBoundaryOrCount"/>.
    /// </summary>
    public static Observable<TSource[]> BufferUniqueByBoundaryOrCount<TSource, TBoundary>(
        this Observable<TSource> source,
        Observable<TBoundary> bufferBoundaries,
        int count,
        IEqualityComparer<TSource> comparer
    )
    {
        return Observable.Create<TSource[]>(observer =>
        {
            var gate = new object();
            // Duplicates by comparer do not raise the count, so a batch flushes at count distinct
            // items; items held in a batch are unique only within that batch.
            var currentBuffer = new HashSet<TSource>(count, comparer);

            void InvokeBufferAndReset()
            {
                if (currentBuffer.Count > 0)
                {
                    var result = currentBuffer.ToArray();
                    currentBuffer.Clear();
                    observer.OnNext(result);
                }
            }

            var disposable = source.Subscribe(
                item =>
                {
                    lock (gate)
                    {
                        currentBuffer.Add(item);
                        if (currentBuffer.Count == count)
                        {
                            InvokeBufferAndReset();
                        }
                    }
                },
                observer.OnErrorResume,
                _ =>
                {
                    lock (gate)
                    {
                        InvokeBufferAndReset();
                        observer.OnCompleted();
                    }
                }
            );

            var boundaryDisposable = bufferBoundaries.Subscribe(
                _ =>
                {
                    lock (gate)
                    {
                        InvokeBufferAndReset();
                    }
                },
                observer.OnErrorResume,
                result =>
                {
                    lock (gate)
                    {
                        InvokeBufferAndReset();
                        observer.OnCompleted(result);
                    }
                }
            );

            return new CompositeDisposable(disposable, boundaryDisposable);
        });
    }

    /// <summary>
    /// Subscribes to the observable following R3 example guidelines: https://github.com/Cysharp/R3?tab=readme-ov-file#error-handling-and-disposeawait
    /// </summary>
    /// <param name="source">Observable to which we subscribe.</param>
    /// <param name="handler">Exception handler.</param>
    /// <typeparam name="T">Observed type.</typeparam>
    /// <typeparam name="TService">Context of the error.</typeparam>
    /// <returns>Disposable for the subscription.</returns>
    public static IDisposable SubscribeHandled<T, TService>(
        this Observable<T> source,
        IExceptionHandler<TService> handler
    )
    {
        // The empty onNext still routes errors and failure completions to the handler.
        return source.SubscribeHandled(_ => { }, handler);
    }

    /// <summary>
    /// Subscribes to the observable following R3 example guidelines: https://github.com/Cysharp/R3?tab=readme-ov-file#error-handling-and-disposeawait
    /// </summary>
    /// <param name="source">Observable to which we subscribe.</param>
    /// <param name="handler">Exception handler.</param>
    /// <typeparam name="T">Observed type.</typeparam>
    /// <typeparam name="TService">Context of the error.</typeparam>
    /// <returns>Disposable for the subscription.</returns>
    public static IDisposable SubscribeHandled<T, TService>(
        this Observable<T> source,
        Action<T> onNext,
        IExceptionHandler<TService> handler
    )
    {
        void OnNext(T arg)
        {
            // A throwing onNext is reported as an error and the subscription keeps running rather
            // than tearing down.
            try
            {
                onNext(arg);
            }
            catch (Exception e)
            {
                handler.HandleAsError(
                    new ReactiveSubscriptionException(e),
                    "Exception caught in onNext notification"
                );
            }
        }

        return source.Subscribe(
            OnNext,
            ex =>
            {
                handler.HandleAsError(
                    new ReactiveSubscriptionException(ex),
                    "Exception caught in onError notification"
                );
            },
            result =>
            {
                // Successful completion is not reported; a failure completion is reported as a
                // warning, not an error.
                if (result.IsFailure)
                {
                    handler.HandleAsWarning(
                        new ReactiveSubscriptionException(result.Exception),
                        "Observable finished unexpectedly with result Failure"
                    );
                }
            }
        );
    }

    /// <summary>
    /// Convenience method for SelectAwait(Async).
    /// When the operation is SelectAwaitOperation.Sequential, it's better performance to use the async/await pattern implementation than use ValueTask directly.
    /// </summary>
    /// <remarks>
    /// Modification of <see cref="ObservableExtensions.SelectAwait{TSource,TResult}(Observable{TSource},Func{TSource,CancellationToken,ValueTask{TResult}},AwaitOperation,bool,bool,int)"/>.
    /// Potential upstream PR: https://github.com/Cysharp/R3/issues/148.
    /// </remarks>
    public static Observable<Unit> SelectAwait<TSource>(
        this Observable<TSource> source,
        Func<TSource, CancellationToken, ValueTask> selector,
        AwaitOperation awaitOperation = default,
        bool configureAwait = true,
        bool cancelOnCompleted = false,
        int maxConcurrent = -1
    )
    {
        // The selector's result is replaced with Unit.Default so a ValueTask selector fits R3's
        // SelectAwait, which needs a result value.
        return source.SelectAwait(
            async (x, ct) =>
            {
                await selector(x, ct);
                return Unit.Default;
            },
            awaitOperation,
            configureAwait,
            cancelOnCompleted,
            maxConcurrent
        );
    }

    public static Observable<Unit> SelectAwait<TSource>(
        this Observable<TSource> source,
        Func<CancellationToken, ValueTask> selector,
        AwaitOperation awaitOperation = default,
        bool configureAwait = true,
        bool cancelOnCompleted = false,
        int maxConcurrent = -1
    )
    {
        // The source value is ignored; only the cancellation token is passed to the selector.
        return source.SelectAwait(
            async (_, ct) =>
            {
                await selector(ct);
                return Unit.Default;
            },
            awaitOperation,
            configureAwait,
            cancelOnCompleted,
            maxConcurrent
        );
    }
}
