/*
 * Builds Dataflow blocks that turn single items into arrays. The first two route a BufferBlock
 * through R3 observables and close a batch once input goes quiet; the third drains whatever is
 * queued and forwards it as one array.
 */
using R3;
using System.Threading.Tasks.Dataflow;
using EvriLix.Shared;
namespace EvriLix.JobsModule;


internal static class BatchBlockEx
{
    public static IPropagatorBlock<TInput, TInput[]> Create<TInput>(int capacity, TimeSpan threshold) {
        BufferBlock<TInput> source = new BufferBlock<TInput>();
        BufferBlock<TInput[]> target = new BufferBlock<TInput[]>();

        Observable<TInput> wrappedObservable = source.AsObservable().ToObservable();
        Observer<TInput[]> wrappedObserver = target.AsObserver().ToObserver();

        // Debounce fires after no item arrives for threshold, and that signal closes the current
        // batch; capacity is passed as the count limit.
        wrappedObservable
            .BufferByBoundaryOrCount(wrappedObservable.Debounce(threshold), capacity)
            .Subscribe(wrappedObserver);

        return DataflowBlock.Encapsulate(source, target);
    }

    public static IPropagatorBlock<TInput, TInput[]> Create<TInput>(TimeSpan threshold) {
        BufferBlock<TInput> source = new BufferBlock<TInput>();
        BufferBlock<TInput[]> target = new BufferBlock<TInput[]>();

        Observable<TInput> wrappedObservable = source.AsObservable().ToObservable();
        Observer<TInput[]> wrappedObserver = target.AsObserver().ToObserver();

        // Same wiring but with no size limit: Chunk emits everything gathered since the last quiet
        // period.
        wrappedObservable
            .Chunk(wrappedObservable.Debounce(threshold))
            .Subscribe(wrappedObserver);

        return DataflowBlock.Encapsulate(source, target);
    }

    public static ITargetBlock<T> Create<T>(ITargetBlock<T[]> linkedBlock, int capacity = -1)
    {
        var incoming = new BufferBlock<T>(new DataflowBlockOptions { BoundedCapacity = capacity });
        Task.Run(async () => {
            // The default capacity of -1 leaves incoming unbounded; the loop ends once incoming is
            // completed and empty, and awaiting SendAsync holds back further drains while
            // linkedBlock is full.
            while (await incoming.OutputAvailableAsync()) {
                if (incoming.TryReceiveAll(out IList<T>? received)) {
                    await linkedBlock.SendAsync(received.ToArray());
                }
            }
        });
        return incoming;
    }
}
