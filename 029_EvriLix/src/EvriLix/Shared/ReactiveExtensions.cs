/*
 * Custom R3 operators that batch, deduplicate and serialize asynchronous work, plus subscription
 * helpers. The buffering operators keep their state per subscription behind a gate lock, which the
 * source, boundary and worker callbacks take before touching the buffer. They forward source
 * errors with OnErrorResume instead of ending the stream. The ExhaustMap overloads start work
 * inside Scan and drop items that arrive while the previous task still runs. SubscribeHandled
 * sends callback exceptions and failed completion to an exception handler, and the SelectAwait
 * overloads adapt ValueTask selectors so they emit Unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared;

public static class ReactiveExtensions
{
    /// <summary>
    /// Batches distinct items while a processor call runs. The first item starts a worker, later
    /// items collect in a set, and after each finished call the worker takes everything buffered so
    /// far as the next batch. E.g. a, then b, b, c during processing of [a] gives a second call
    /// with [b, c]. A null comparer gives the set's default equality.
    /// </summary>
    public static Observable<TResult> AccumulateUniqueWhileProcessing<T, TResult>(
        this Observable<T> source,
        Func<T[], Task<TResult>> processor,
        IEqualityComparer<T>? comparer = null)
    {
        return Observable.Create<TResult>(observer =>
        {
            var gate = new object();
            // Uniqueness holds only within one pending batch; an item equal to one already handed
            // to the processor is buffered again.
            var buffer = new HashSet<T>(comparer);
            var processingTask = Task.CompletedTask;
            var isSourceCompleted = false;
            var subscription = source.Subscribe(
                item =>
                {
                    lock (gate)
                    {
                        buffer.Add(item);

                        // At most one worker runs; while processingTask is pending, new items just
                        // wait in the buffer.
                        if (processingTask.IsCompleted)
                        {
                            // ProcessBufferAsync runs synchronously up to its first real await
                            // while this lock is still held; Monitor locks are reentrant, so its
                            // inner lock succeeds and the processor's synchronous part also runs
                            // under gate.
                            processingTask = ProcessBufferAsync();
                        }
                    }
                },
                observer.OnErrorResume,
                _ =>
                {
                    lock (gate)
                    {
                        isSourceCompleted = true;

                        // Completion that arrives while a worker runs is left to that worker,
                        // which emits OnCompleted once it finds the buffer empty.
                        if (processingTask.IsCompleted)
                        {
                            processingTask = ProcessBufferAsync();
                        }
                    }
                });

            // Only the source subscription is disposed here; nothing cancels a processor call
            // already in progress.
            return new CompositeDisposable(subscription);

            async Task ProcessBufferAsync()
            {
                while (true)
                {
                    T[] itemsToProcess;

                    lock (gate)
                    {
                        if (buffer.Count == 0)
                        {
                            // OnCompleted waits until the last batch has been processed and
                            // emitted, so no result follows completion.
                            if (isSourceCompleted)
                            {
                                observer.OnCompleted();
                            }

                            // Marked finished under the gate, so an item or completion that comes
                            // before this task ends starts a new worker.
                            processingTask = Task.CompletedTask;
                            break;
                        }

                        // Snapshot and clear under the lock so the processor works on its own
                        // array while new items refill the emptied set.
                        itemsToProcess = buffer.ToArray();
                        buffer.Clear();
                    }

                    try
                    {
                        // This call is outside the worker's lock, so items arriving during an
                        // asynchronous processor call are buffered for the next pass.
                        var result = await processor(itemsToProcess);
                        observer.OnNext(result);
                    }
                    catch (Exception ex)
                    {
                        observer.OnErrorResume(ex);
                        // After a processor failure the failed batch stays lost; the worker goes on
                        // with the items buffered meanwhile, so they and completion are not
                        // stranded.
                        continue;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Scan keeps (Task, Index); an item starts function only if the stored task has completed,
    /// otherwise Scan returns the same state and the item is dropped. E.g. a starts Ta with index
    /// 1; b arriving while Ta runs yields (Ta, 1) again, which DistinctUntilChanged removes; c
    /// after Ta finishes yields (Tc, 2).
    /// </summary>
    public static Observable<TResult> ExhaustMap<TSource, TResult>(
        this Observable<TSource> source,
        TResult startWith,
        Func<TSource, ValueTask<TResult>> function)
    {
        // startWith only seeds a completed task so the first item always starts work; Scan does
        // not emit its seed, so startWith itself never appears in the output.
        var task = Task.FromResult(startWith);
        // The index makes each started task a new tuple even if function returns a task instance
        // seen before, so DistinctUntilChanged still lets it through.
        var index = 0;

        // function runs inside the Scan accumulator as soon as the item arrives; SelectAwait only
        // awaits the resulting task and emits its result.
        return source
                .Scan(
                    (Task: task, Index: index),
                    (previous, item) =>
                        previous.Task.IsCompleted
                            ? (function(item).AsTask(), previous.Index + 1)
                            : previous)
                .DistinctUntilChanged()
                .SelectAwait((e, ct) => new ValueTask<TResult>(e.Task));
    }

    /// <summary>
    /// Same exhaust logic for work without a result; each started task is emitted as Unit once
    /// awaited, with configureAwait passed on to SelectAwait.
    /// </summary>
    public static Observable<Unit> ExhaustMap<TSource>(
        this Observable<TSource> source,
        Func<TSource, ValueTask> function,
        bool configureAwait = true)
    {
        // A completed seed lets the first item start work immediately.
        var task = Task.CompletedTask;
        var index = 0;

        return source.Scan((task, index), (previous, item) => previous.task.IsCompleted
                                                                  ? (function(item).AsTask(), previous.index + 1)
                                                                  : previous)
            .DistinctUntilChanged()
            .SelectAwait((e, _) => new(e.task), configureAwait: configureAwait);
    }

    /// <summary>
    /// Emits the collected items as an array when count items have gathered, when the boundary
    /// signals, or when either stream completes; empty buffers are never emitted. E.g. count 3 with
    /// a, b, boundary, c gives [a, b], then [c] at the next flush.
    /// </summary>
    public static Observable<TSource[]> BufferByBoundaryOrCount<TSource, TBoundary>(
        this Observable<TSource> source,
        Observable<TBoundary> bufferBoundaries,
        int count)
    {
        return Observable.Create<TSource[]>(observer =>
        {
            var gate = new object();
            // count is also the list's initial capacity, so a negative count throws when the
            // subscription is created; with count 0 the size check never matches and only
            // boundaries and completion flush.
            var currentBuffer = new List<TSource>(count);

            var sourceSubscription = source.Subscribe(
                item =>
                {
                    lock (gate)
                    {
                        currentBuffer.Add(item);

                        if (currentBuffer.Count == count)
                        {
                            EmitBuffer();
                        }
                    }
                },
                observer.OnErrorResume,
                _ =>
                {
                    // Remaining items are flushed before completion; the source's completion
                    // result is discarded and success is reported.
                    lock (gate)
                    {
                        EmitBuffer();
                        observer.OnCompleted();
                    }
                });

            var boundarySubscription = bufferBoundaries.Subscribe(
                _ =>
                {
                    lock (gate)
                    {
                        EmitBuffer();
                    }
                },
                observer.OnErrorResume,
                result =>
                {
                    // Boundary completion also ends the output, passing its own result through
                    // after the final flush.
                    lock (gate)
                    {
                        EmitBuffer();
                        observer.OnCompleted(result);
                    }
                });

            return new CompositeDisposable(sourceSubscription, boundarySubscription);

            void EmitBuffer()
            {
                if (currentBuffer.Count > 0)
                {
                    // Copy and clear both happen under the caller's lock, so OnNext gets an array
                    // that later items cannot change.
                    var array = currentBuffer.ToArray();
                    currentBuffer.Clear();
                    observer.OnNext(array);
                }
            }
        });
    }

    /// <summary>
    /// Same flushing rules as BufferByBoundaryOrCount, but items go into a set under comparer, so
    /// count measures distinct items; e.g. count 2 with a, a, b emits [a, b] when b arrives.
    /// </summary>
    public static Observable<TSource[]> BufferUniqueByBoundaryOrCount<TSource, TBoundary>(
        this Observable<TSource> source,
        Observable<TBoundary> bufferBoundaries,
        int count,
        IEqualityComparer<TSource> comparer)
    {
        return Observable.Create<TSource[]>(observer =>
        {
            var gate = new object();
            // As above, a negative count throws here, at subscription time.
            var currentBuffer = new HashSet<TSource>(count, comparer);

            var sourceSubscription = source.Subscribe(
                item =>
                {
                    lock (gate)
                    {
                        currentBuffer.Add(item);

                        if (currentBuffer.Count == count)
                        {
                            EmitBuffer();
                        }
                    }
                },
                observer.OnErrorResume,
                _ =>
                {
                    lock (gate)
                    {
                        EmitBuffer();
                        observer.OnCompleted();
                    }
                });

            var boundarySubscription = bufferBoundaries.Subscribe(
                _ =>
                {
                    lock (gate)
                    {
                        EmitBuffer();
                    }
                },
                observer.OnErrorResume,
                result =>
                {
                    lock (gate)
                    {
                        EmitBuffer();
                        observer.OnCompleted(result);
                    }
                });

            return new CompositeDisposable(sourceSubscription, boundarySubscription);

            void EmitBuffer()
            {
                if (currentBuffer.Count > 0)
                {
                    var array = currentBuffer.ToArray();
                    currentBuffer.Clear();
                    observer.OnNext(array);
                }
            }
        });
    }

    /// <summary>
    /// Subscribes for side effects only, with every failure routed through the handler.
    /// </summary>
    public static IDisposable SubscribeHandled<T, TService>(
        this Observable<T> source,
        IExceptionHandler<TService> handler)
    {
        return source.SubscribeHandled(_ => { }, handler);
    }

    /// <summary>
    /// Exceptions from onNext and error notifications are reported as errors and failed completion
    /// as a warning, each wrapped in ReactiveSubscriptionException; successful completion is
    /// silent.
    /// </summary>
    public static IDisposable SubscribeHandled<T, TService>(
        this Observable<T> source,
        Action<T> onNext,
        IExceptionHandler<TService> handler)
    {
        void SafeOnNext(T arg)
        {
            try
            {
                onNext(arg);
            }
            catch (Exception ex)
            {
                // Catching here keeps a throwing onNext from reaching the source, so the
                // subscription goes on receiving items after the report.
                handler.HandleAsError(new ReactiveSubscriptionException(ex), "Exception caught in onNext notification");
            }
        }

        return source.Subscribe(SafeOnNext,
            ex => handler.HandleAsError(new ReactiveSubscriptionException(ex),
                "Exception caught in onError notification"),
            result =>
            {
                // Only a failed completion is reported; a successful one needs no handling.
                if (result.IsFailure)
                {
                    handler.HandleAsWarning(
                        new ReactiveSubscriptionException(result.Exception),
                        "Observable finished unexpectedly with result Failure");
                }
            });
    }

    /// <summary>
    /// Adapts a ValueTask selector to R3's SelectAwait by emitting Unit.Default after each call
    /// completes; all options pass through unchanged.
    /// </summary>
    public static Observable<Unit> SelectAwait<TSource>(
        this Observable<TSource> source,
        Func<TSource, CancellationToken, ValueTask> selector,
        AwaitOperation awaitOperation = AwaitOperation.Sequential,
        bool configureAwait = true,
        bool cancelOnCompleted = false,
        int maxConcurrent = -1)
    {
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

    /// <summary>
    /// Variant for work that ignores the item; the selector receives only the cancellation token.
    /// </summary>
    public static Observable<Unit> SelectAwait<TSource>(
        this Observable<TSource> source,
        Func<CancellationToken, ValueTask> selector,
        AwaitOperation awaitOperation = AwaitOperation.Sequential,
        bool configureAwait = true,
        bool cancelOnCompleted = false,
        int maxConcurrent = -1)
    {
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
