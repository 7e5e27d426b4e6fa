/*
 * Builds dataflow blocks that turn single items into arrays. The first two pass a BufferBlock
 * through R3 observables into an output BufferBlock and release an array once the threshold passes
 * with no new item. The third drains whatever is queued into one array per pass and sends it to a
 * given target.
 */
using System.Threading.Tasks.Dataflow;
using EvriLix.Shared;
using R3;

namespace EvriLix.JobsModule.DataflowBlocks;

internal static class BatchBlockEx
{
    public static IPropagatorBlock<TInput, TInput[]> Create<TInput>(int capacity, TimeSpan threshold)
    {
        var buffer = new BufferBlock<TInput>();
        var outgoing = new BufferBlock<TInput[]>();

        var bufferObservable = buffer.AsObservable().ToObservable();
        var outgoingObserver = outgoing.AsObserver().ToObserver();

        // Debounce fires only after threshold elapses with no new item; that signal and capacity
        // are the two limits passed on.
        bufferObservable.BufferByBoundaryOrCount(bufferObservable.Debounce(threshold), capacity).Subscribe(outgoingObserver);

        return DataflowBlock.Encapsulate(buffer, outgoing);
    }

    public static IPropagatorBlock<TInput, TInput[]> Create<TInput>(TimeSpan threshold)
    {
        var buffer = new BufferBlock<TInput>();
        var outgoing = new BufferBlock<TInput[]>();

        var bufferObservable = buffer.AsObservable().ToObservable();
        var outgoingObserver = outgoing.AsObserver().ToObserver();

        // R3's Chunk releases the items gathered so far each time the debounced signal fires, so
        // items at 0, 100 and 200 ms with a 500 ms threshold go out together near 700 ms.
        bufferObservable.Chunk(bufferObservable.Debounce(threshold)).Subscribe(outgoingObserver);

        return DataflowBlock.Encapsulate(buffer, outgoing);
    }

    public static ITargetBlock<T> Create<T>(ITargetBlock<T[]> linkedBlock, int capacity = -1)
    {
        var incoming = new BufferBlock<T>(new DataflowBlockOptions { BoundedCapacity = capacity });

        _ = Task.Run(async () =>
        {
            // OutputAvailableAsync returns false once incoming is completed and empty, which ends
            // the loop.
            while (await incoming.OutputAvailableAsync())
            {
                // TryReceiveAll takes every queued item at once, so three waiting items go out as
                // one array of three.
                if (incoming.TryReceiveAll(out var messages))
                    await linkedBlock.SendAsync(messages.ToArray());
            }
        });
        
        return incoming;
    }
}
