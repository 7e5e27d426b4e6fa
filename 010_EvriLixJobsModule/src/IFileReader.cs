/*
 * Declares reading a file for upload as an async stream of chunks paired with the job.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileReader
{
	IAsyncEnumerable<(FileChunk, UploadJob)> ReadFileForUpload(UploadJob job, CancellationToken cancellationToken);
}
