/*
 * Contract that encrypts a stream for an upload job, asynchronously yielding chunks each paired
 * with its job.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Contracts;

internal interface IFileEncryptor
{
    IAsyncEnumerable<(FileChunk chunk, UploadJob job)> EncryptFile(
        UploadJob uploadJob, 
        Stream stream, 
        CancellationToken cancellationToken);
}
