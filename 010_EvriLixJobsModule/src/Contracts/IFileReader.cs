/*
 * Contract that reads a file for an upload job, asynchronously yielding chunks each paired with
 * the job.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Contracts
{
    internal interface IFileReader
    {
        IAsyncEnumerable<(FileChunk chunk, UploadJob job)> ReadFileForUpload(UploadJob job,
            CancellationToken cancellationToken);
    }
}
