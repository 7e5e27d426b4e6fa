using System.Collections.Immutable;
using EvriLix.Shared.Core;
using R3;

namespace EvriLix.JobsModule.Extensions;

internal static class ReactiveExtensions
{
    /// <summary>
    /// Buffers items from the source observable until a predicate from a boundary observable evaluates to true.
    /// </summary>
    /// <param name="source">The observable sequence to buffer.</param>
    /// <param name="predicateObservable">An observable sequence whose values are used to determine buffer boundaries.</param>
    /// <param name="bufferWhen">A function that evaluates values from the predicate observable to decide whether
    /// to continue buffering or release the buffer (when predicate returns false).</param>
    /// <returns>An observable sequence of buffered arrays. Each array contains buffered items from the source observable.
    /// When the predicate from the boundary observable returns false, the buffer is flushed.</returns>
    /// <typeparam name="TSource">The type of elements in the source observable sequence.</typeparam>
    /// <typeparam name="TPredicate">The type of elements in the predicate observable sequence.</typeparam>
    public static Observable<TSource[]> ConditionalBuffer<TSource, TPredicate>(this Observable<TSource> source, Observable<TPredicate> predicateObservable, Func<TPredicate, bool> bufferWhen)
    {
        // Each subscriber gets its own buffer and lock, so subscribers never share pending items.
        return Observable.Create<TSource[]>(observer =>
        {
            var buffer = new List<TSource>();
            var sync = new object();
            // Shares one subscription to the predicate between the WithLatestFrom and the flush,
            // so both see the same values.
            predicateObservable = predicateObservable.Publish().RefCount();
            var sourceSubscription = source
                .WithLatestFrom(predicateObservable, (f, predicate) => (Item: f, predicate))
                .Subscribe(tuple =>
                {
                    // The lock is needed because source items and predicate flushes can arrive on
                    // different threads.
                    lock (sync)
                    {
                        if (bufferWhen(tuple.predicate))
                        {
                            // Continue buffering while the predicate is true
                            buffer.Add(tuple.Item);
                        }
                        else
                        {
                            // When the predicate turns false, release the collected buffer
                            observer.OnNext(buffer.Append(tuple.Item).ToArray());
                            buffer.Clear();
                        }
                    }
                });

            // Subscribe to the signal observable to flush the buffer when the predicate is false

            var flushSubscription = predicateObservable
                .Where(i => !bufferWhen(i))
                .Subscribe(_ =>
                {
                    lock (sync)
                    {
                        // Nothing is emitted for an empty buffer, so a run of false predicate
                        // values gives no empty arrays.
                        if (buffer.Count > 0)
                        {
                            observer.OnNext(buffer.ToArray());
                            buffer.Clear();
                        }
                    }
                });

            // Disposing the result ends both subscriptions; anything still in the buffer is
            // discarded.
            return new CompositeDisposable(sourceSubscription, flushSubscription);
        });
    }
}
