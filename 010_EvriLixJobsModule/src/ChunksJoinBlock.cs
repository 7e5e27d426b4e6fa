using System.Threading.Tasks.Dataflow;
using EvriLix.Shared.Data;
namespace EvriLix.JobsModule;

internal static class ChunksJoinBlock
{
    public static IPropagatorBlock<(UploadJob job, FileChunk chunk), UploadJob> CreateJoinChunksBlock(int maxCapacity)
    {
        // need to group chunks by job id
        // in order to do so a non thread safe dictionary is needed
        // ActionBlock can run only one task at a time which mean
        // that threads writing to the dictionary will not be racing
        Dictionary<Guid, List<FileChunk>> grouped = new();
        BufferBlock<UploadJob> outgoing = new(new DataflowBlockOptions() { BoundedCapacity = maxCapacity, EnsureOrdered = false });

        // BoundedCapacity 1 makes this block refuse new tuples while it waits on outgoing. That
        // passes back pressure upstream.
        ActionBlock<(UploadJob, FileChunk)> actionBlock = new(
            async jobChunkTuple => {
                var (job, chunk) = jobChunkTuple;
                if (!grouped.TryGetValue(job.FileId, out var foundChunks)) {
                    foundChunks = new List<FileChunk>();
                    grouped.Add(job.FileId, foundChunks);
                }
                foundChunks.Add(chunk);
                // The job's ChunksToUpload length is the expected chunk count. Chunks are grouped
                // by FileId, not by job Id.
                if (foundChunks.Count < job.ChunksToUpload.Length) {
                    return;
                }

                // Holds chunks in arrival order. The expected count is read from this array above,
                // so it must be replaced only once the group is complete.
                job.ChunksToUpload = foundChunks.ToArray();
                // outgoing block exerts back pressure
                await outgoing.SendAsync(job).ConfigureAwait(false);
                // The entry stays in the dictionary, emptied, so a later job for the same FileId
                // counts from zero.
                foundChunks.Clear();
            },
            new ExecutionDataflowBlockOptions()
            {
                BoundedCapacity = 1,
                MaxDegreeOfParallelism = 1,
            }
        );

        actionBlock.Completion.ContinueWith(t => {
            if (t.IsFaulted) ((IDataflowBlock)outgoing).Fault(t.Exception!);
            else outgoing.Complete();
        }, TaskScheduler.Default);

        return DataflowBlock.Encapsulate(actionBlock, outgoing);
    }
}
