/*
 * Holds source items while the predicate stream says to buffer, and releases them as arrays when
 * it stops saying so.
 */
using R3;

namespace EvriLix.JobsModule;

internal static class ReactiveExtensions
{
    public static Observable<TSource[]> ConditionalBuffer<TSource, TPredicate>(
        this Observable<TSource> source,
        Observable<TPredicate> predicateObservable,
        Func<TPredicate, bool> bufferWhen) {
        return Observable.Create<TSource[]>(observer => {
            var buffer = new List<TSource>();
            var sync = new object();
            // Shares one subscription to the predicate stream between the two subscribers below.
            predicateObservable = predicateObservable.Publish().RefCount();

            var subscription1 = source.WithLatestFrom(predicateObservable, (f, predicate) => (f, predicate))
                .Subscribe(tuple => {
                    lock(sync) {
                        // WithLatestFrom drops items that arrive before the first predicate value;
                        // once held a and b, a releasing c emits [a, b, c].
                        if(bufferWhen(tuple.predicate)) {
                            buffer.Add(tuple.f);
                        }
                        else {
                            observer.OnNext(buffer.Append(tuple.f).ToArray());
                            buffer.Clear();
                        }
                    }
                });

            // A releasing predicate value flushes a non-empty buffer without waiting for the next
            // item.
            var subscription2 = predicateObservable
                .Where(i => !bufferWhen(i))
                .Subscribe(_ => {
                    lock(sync) {
                        if(buffer.Count == 0)
                            return;

                        observer.OnNext(buffer.ToArray());
                        buffer.Clear();
                    }
                });

            return new CompositeDisposable(subscription1, subscription2);
        });
    }
}
