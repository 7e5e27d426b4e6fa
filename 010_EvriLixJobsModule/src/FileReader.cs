/*
 * Streams one upload job's file as encrypted chunks and fills in the job's checksum and USN along
 * the way. ReadFileForUpload holds a single-slot semaphore for the whole enumeration, so only one
 * file is read at a time until the caller finishes or disposes the enumerator. It encrypts the
 * thumbnail, rewinds the stream and takes an exclusive lock on it. It then checks the size and
 * hands a hashing wrapper to the file encryptor. The checksum is set just before the final chunk
 * is yielded.
 */
using System.Runtime.CompilerServices;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class FileReader : IFileReader
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IThumbnailEncryptor _thumbnailEncryptor;
    private readonly IFileEncryptor _fileEncryptor;
    /// <summary>
    /// Capacity 1 serializes enumerations across every caller sharing this reader.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);

    public FileReader(
        IFileOperationWrapper fileOperationWrapper,
        IFileEncryptor fileEncryptor,
        IThumbnailEncryptor thumbnailEncryptor)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _fileEncryptor = fileEncryptor;
        _thumbnailEncryptor = thumbnailEncryptor;
    }

    public async IAsyncEnumerable<(FileChunk, UploadJob)> ReadFileForUpload(UploadJob job,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The lock stays held across every yield, so a consumer that stops enumerating without
        // disposing keeps other reads waiting.
        using var _ = await _lock.LockAsync(cancellationToken);

        var inputStream = _fileOperationWrapper.OpenReadShared(job.Path);

        await using (inputStream)
        {
            // Zero-length jobs skip the thumbnail step.
            if (job.Size > 0)
            {
                await _thumbnailEncryptor.EncryptThumbnail(job, cancellationToken);
            }

            // Rewinds so encryption and hashing start at byte 0 whatever position the stream has
            // at this point.
            inputStream.Seek(0, SeekOrigin.Begin);

            using (_fileOperationWrapper.LockExclusive(inputStream, false))
            {
                await using var sha1Hashed = new SHA1Stream(inputStream);

                // Compares the job's recorded size with the size on disk now, so a file that
                // changed since the job was created fails instead of uploading mismatched data.
                if (job.Size != _fileOperationWrapper.GetFileSize(job.Path))
                    throw new FileEncryptionException(
                        "The in-memory file size doesn't match the actual size.");

                if (inputStream is FileStream fStream)
                    job.Usn = _fileOperationWrapper.GetUsn(fStream.SafeFileHandle).Usn;

                var chunkEncryptor = _fileEncryptor.EncryptFile(job, sha1Hashed, cancellationToken)
                    .GetAsyncEnumerator();
                await using (chunkEncryptor)
                {
                    while (await chunkEncryptor.MoveNextAsync())
                    {
                        var chunk = chunkEncryptor.Current;
                        // Intermediate chunks pass straight through; only the last one waits on
                        // the hash.
                        if (!IsLastChunk(chunk))
                        {
                            yield return chunk; //intermediate chunk
                            continue;
                        }

                        // The hash is read only when the last chunk arrives, after the encryptor
                        // has consumed the wrapped stream.
                        if (string.IsNullOrEmpty(sha1Hashed.Hash))
                            throw new FileEncryptionException("The hash of the file is empty.");
                        job.Checksum = "SHA1:" + sha1Hashed.Hash;

                        yield return chunk; //last chunk
                    }
                }
            }
        }
    }

    private static bool IsLastChunk((FileChunk, UploadJob) chunk)
    {
        // Uses == against the final entry of ChunksToUpload; Last() throws if that collection is
        // empty.
        return chunk.Item1 == chunk.Item2.ChunksToUpload.Last();
    }
}
