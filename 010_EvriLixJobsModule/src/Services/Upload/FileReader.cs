/*
 * Streams an upload job's file as encrypted chunks, each paired with its job. Under a semaphore
 * held per instance, it opens the file, encrypts a thumbnail for non-empty files, rewinds, then
 * locks the stream exclusively and wraps it in a SHA1Stream that the file encryptor reads through.
 * Before encrypting, it checks the job's size against the file on disk and, for file streams,
 * records the USN.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using EvriLix.Shared.Data;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Core.Utility;
using EvriLix.JobsModule.Contracts;
using EvriLix.Shared.Contracts.Wrappers.IO;

namespace EvriLix.JobsModule.Services.Upload;

internal class FileReader : IFileReader
{
    /// <summary>
    /// One slot, so only one enumeration reads a file at a time. The lock stays held until the
    /// caller finishes or disposes the enumeration.
    /// </summary>
    private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IThumbnailEncryptor _thumbnailEncryptor;
    private readonly IFileEncryptor _fileEncryptor;

    public FileReader(
        IFileOperationWrapper fileOperationWrapper,
        IFileEncryptor fileEncryptor,
        IThumbnailEncryptor thumbnailEncryptor)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _fileEncryptor = fileEncryptor;
        _thumbnailEncryptor = thumbnailEncryptor;
    }

    public async IAsyncEnumerable<(FileChunk FileChunk, UploadJob Job)> ReadFileForUpload(UploadJob job,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using (await _lock.LockAsync(cancellationToken))
        await using (var inputStream = _fileOperationWrapper.OpenReadShared(job.Path))
        {
            // A file of size 0 skips thumbnail encryption.
            if (job.Size > 0)
            {
                await _thumbnailEncryptor.EncryptThumbnail(job, cancellationToken);
            }

            // In case the thumbnail encryption seeks the input stream.
            inputStream.Seek(0, SeekOrigin.Begin);

            using (_fileOperationWrapper.LockExclusive(inputStream, false))
            await using (var sha1Stream = new SHA1Stream(inputStream))
            {
                var inputFileSize = _fileOperationWrapper.GetFileSize(job.Path);

                // A file that changed since the job was made fails here before any chunk is
                // yielded. For example, a job that recorded 100 bytes fails when the file now
                // holds 120.
                if (job.Size != inputFileSize)
                {
                    throw new FileEncryptionException(
                        "The in-memory file size doesn't match the actual size.");
                }

                if (inputStream is FileStream fs)
                {
                    job.Usn = _fileOperationWrapper.GetUsn(fs.SafeFileHandle).Usn;
                }

                await foreach (var chunk in _fileEncryptor.EncryptFile(job, sha1Stream, cancellationToken))
                {
                    if (IsLastChunk(chunk))
                    {
                        if (string.IsNullOrEmpty(sha1Stream.Hash))
                        {
                            throw new FileEncryptionException("The hash of the file is empty.");
                        }

                        // The checksum is set before the last chunk is yielded, so a consumer
                        // handling that chunk already sees it on the job.
                        job.Checksum = "SHA1:" + sha1Stream.Hash;

                        yield return chunk;
                    }
                    else
                    {
                        yield return chunk;
                    }
                }
            }
        }
    }


    /// <summary>
    /// True when the chunk equals the final entry of the job's ChunksToUpload.
    /// </summary>
    private static bool IsLastChunk((FileChunk FileChunk, UploadJob Job) chunk) =>
        chunk.FileChunk == chunk.Job.ChunksToUpload[^1];
}
