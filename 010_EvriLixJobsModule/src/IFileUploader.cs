/*
 * Declares a three-stage upload contract: prepare a batch of jobs, upload single chunks and get
 * each job back paired with its chunk, then complete the batch.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public interface IFileUploader
{
	Task PrepareUploads(UploadJob[] jobs, CancellationToken cancellationToken);
	Task<(UploadJob, FileChunk)> Upload(UploadJob job, FileChunk chunk, CancellationToken cancellationToken);
	Task CompleteUploads(UploadJob[] jobs, CancellationToken cancellationToken);
}
