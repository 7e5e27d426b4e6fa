using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts
{
    /// <summary>
    /// Represents low-level API to communicate with AWS
    /// </summary>
    public interface ICloudStorageService
    {
        /// <summary>
        /// Get URL for downloading of requested files
        /// </summary>
        Task<FileDownloadUrl[]> GetUrlsForFilesDownload(Guid[] objectIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get URLs for uploading of requested files
        /// </summary>
        Task<FileUploadUrls[]> CreateUploadOperations(int[] partCounts, CancellationToken cancellationToken = default);

        /// <summary>
        /// Complete previously created file upload operations
        /// </summary>
        Task<CompletedUpload[]> CompleteUpload(UploadToComplete[] uploadsToComplete, CancellationToken cancellationToken = default);

        /// <summary>
        /// Upload part of the file
        /// </summary>
        Task<string> UploadPart(FileChunk chunk, Observer<long> progressObserver, CancellationToken cancellationToken = default);

        /// <summary>
        /// Complete previously created file upload operation
        /// </summary>
        Task<CompletedUpload> CompleteUpload(UploadToComplete uploadToComplete, CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete files located by provided object IDs
        /// </summary>
        Task DeleteFiles(IEnumerable<Guid> objectIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete all files from the file locker
        /// </summary>
        Task DeleteLocker(Guid lockerId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get list of object IDs for the file locker
        /// </summary>
        IAsyncEnumerable<Guid> GetObjects(Guid lockerId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get list of object IDs for the provided object IDs
        /// </summary>
        IAsyncEnumerable<Guid> GetObjects(Guid[] objects, CancellationToken cancellationToken = default);
    }
}
