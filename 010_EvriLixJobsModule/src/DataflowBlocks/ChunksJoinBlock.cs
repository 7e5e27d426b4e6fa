/*
 * Builds a block that collects chunks per file id and emits the job once it has as many chunks as
 * its ChunksToUpload array. An action block with a capacity of 1 and a single thread does the
 * grouping, so the dictionary needs no lock. It sends finished jobs to a bounded, unordered
 * buffer.
 */
using System.Threading.Tasks.Dataflow;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.DataflowBlocks;

internal static class ChunksJoinBlock
{
    public static IPropagatorBlock<(UploadJob job, FileChunk chunk), UploadJob> CreateJoinChunksBlock(
        int maxCapacity)
    {
        var grouped = new Dictionary<Guid, List<FileChunk>>();
        // When maxCapacity finished jobs are waiting, SendAsync below waits, which stalls chunk
        // intake as well.
        var outgoing = new BufferBlock<UploadJob>(new DataflowBlockOptions
        {
            BoundedCapacity = maxCapacity,
            EnsureOrdered = false
        });

        var actionBlock = new ActionBlock<(UploadJob job, FileChunk chunk)>(async jobChunkTuple =>
        {
            var (job, chunk) = jobChunkTuple;
            if (!grouped.TryGetValue(job.FileId, out var buffer))
            {
                buffer = [];
                grouped.Add(job.FileId, buffer);
            }

            buffer.Add(chunk);
            // A job expecting 3 chunks is emitted only on its third chunk; ChunksToUpload is then
            // replaced by the chunks in arrival order.
            if (buffer.Count < job.ChunksToUpload.Length)
            {
                return;
            }
            
            job.ChunksToUpload = [.. buffer];

            await outgoing.SendAsync(job)
                .ConfigureAwait(false);
            buffer.Clear();
        }, new ExecutionDataflowBlockOptions
        {
            // The capacity should be 1 with parallelism 1 in order to exert backpressure
            // when the number of produced jobs to send to AWS exceeds the chunk size per file
            BoundedCapacity = 1,
            MaxDegreeOfParallelism = 1
        });

        // Encapsulate does not link the two blocks, so this hands the action block's completion,
        // or its fault and exception, on to outgoing.
        actionBlock.Completion.ContinueWith(t =>
        {
            if (t.IsFaulted) ((IDataflowBlock)outgoing).Fault(t.Exception!);
            else outgoing.Complete();
        }, TaskScheduler.Default);

        return DataflowBlock.Encapsulate(actionBlock, outgoing);
    }
}
