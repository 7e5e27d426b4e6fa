/*
 * Declares the asynchronous contract for the cloud storage service, covering download and upload
 * URL requests, uploading in parts, deletion, quota and object listing. Every method takes a
 * cancellation token that defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;
using R3;

namespace EvriLix.CloudStorage;

internal interface ICloudStorageApiService
{
    public Task<GetObjectsUrlResponse> GetObjectDownloadUrls(GetObjectsUrlRequest request, CancellationToken cancellationToken = default);
    public Task<PrepareUploadResponse> GetObjectUploadUrls(PrepareUploadRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a bare string rather than a response type, and takes an R3 observer of long values
    /// for progress reporting.
    /// </summary>
    public Task<string> UploadPart(UploadPartRequest request, Observer<long> progressObserver, CancellationToken cancellationToken = default);
    public Task<CompleteUploadResponse> CompleteUpload(CompleteUploadRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both deletions return a plain Task, so callers get no result.
    /// </summary>
    public Task DeleteObjects(DeleteObjectsRequest request, CancellationToken cancellationToken = default);
    public Task DeleteLocker(DeleteLockerRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Needs no request, unlike the other calls.
    /// </summary>
    public Task<GetQuotaResponse> GetQuota(CancellationToken cancellationToken = default);
    public Task<GetObjectsResponse> GetObjects(GetObjectsRequest request, CancellationToken cancellationToken = default);
}
