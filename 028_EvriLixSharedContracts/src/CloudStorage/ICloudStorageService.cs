/*
 * Declares the remote object-storage calls: download URLs in batches, multipart uploads, and
 * deleting objects or a whole locker. Uploading takes three calls. CreateUploadOperations takes
 * one part count per file, UploadPart sends a single chunk, reports bytes to the observer and
 * returns a string, and CompleteUpload finishes one upload or a batch.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts.CloudStorage;

public interface ICloudStorageService
{
    Task<FileDownloadUrl[]> GetUrlsForFilesDownload(Guid[] objectIds, CancellationToken cancellationToken = default);

    Task<FileUploadUrls[]> CreateUploadOperations(int[] partCounts, CancellationToken cancellationToken = default);

    Task<CompletedUpload[]> CompleteUpload(UploadToComplete[] uploadsToComplete, CancellationToken cancellationToken = default);

    Task<string> UploadPart(FileChunk chunk, Observer<long> progressObserver, CancellationToken cancellationToken = default);

    Task<CompletedUpload> CompleteUpload(UploadToComplete uploadToComplete, CancellationToken cancellationToken = default);

    Task DeleteFiles(IEnumerable<Guid> objectIds, CancellationToken cancellationToken = default);

    Task DeleteLocker(Guid lockerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both overloads stream object ids as an IAsyncEnumerable, taken either from one locker or
    /// from a given array of ids.
    /// </summary>
    IAsyncEnumerable<Guid> GetObjects(Guid lockerId, CancellationToken cancellationToken = default);

    IAsyncEnumerable<Guid> GetObjects(Guid[] objects, CancellationToken cancellationToken = default);
}
