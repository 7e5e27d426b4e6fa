/*
 * Declares a batched upload contract: PrepareUploads and CompleteUploads take the whole job array,
 * while Upload handles one chunk and returns its job with it.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Contracts;

public interface IFileUploader
{
    Task PrepareUploads(UploadJob[] jobs, CancellationToken cancellationToken);
    Task<(UploadJob, FileChunk)> Upload(UploadJob job, FileChunk chunk, CancellationToken cancellationToken);
    Task CompleteUploads(UploadJob[] jobs, CancellationToken cancellationToken);
}
