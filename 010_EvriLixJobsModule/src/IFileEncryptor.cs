/*
 * Declares encryption of a stream for an upload job, yielding each encrypted chunk paired with its
 * job as an async stream.
 */
using EvriLix.Shared;
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileEncryptor
{
	IAsyncEnumerable<(FileChunk encryptedChunk, UploadJob uploadJob)> EncryptFile(UploadJob uploadJob, Stream stream, CancellationToken cancellationToken);
}
