/*
 * Declares the asynchronous calls a storage client makes: request download or upload URLs, upload
 * parts, complete uploads, delete objects or lockers, read quota and list objects. Completion
 * needs data from the earlier steps, namely the upload id returned by preparation and a number and
 * ETag for each uploaded part.
 */
using EvriLix.CloudStorage.Models.Requests;
using EvriLix.CloudStorage.Models.Responses;
using R3;

namespace EvriLix.CloudStorage.Contracts;

internal interface ICloudStorageApiService
{
    Task<GetObjectsUrlResponse> GetObjectDownloadUrls(GetObjectsUrlRequest request, CancellationToken cancellationToken = default);
    Task<PrepareUploadResponse> GetObjectUploadUrls(PrepareUploadRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Progress is pushed as long values through an R3 Observer, and the part upload yields a
    /// single string.
    /// </summary>
    Task<string> UploadPart(UploadPartRequest request, Observer<long> progressObserver, CancellationToken cancellationToken = default);
    Task<CompleteUploadResponse> CompleteUpload(CompleteUploadRequest request, CancellationToken cancellationToken = default);
    Task DeleteObjects(DeleteObjectsRequest request, CancellationToken cancellationToken = default);
    Task DeleteLocker(DeleteLockerRequest request, CancellationToken cancellationToken = default);
    Task<GetQuotaResponse> GetQuota(CancellationToken cancellationToken = default);
    Task<GetObjectsResponse> GetObjects(GetObjectsRequest request, CancellationToken cancellationToken = default);
}
