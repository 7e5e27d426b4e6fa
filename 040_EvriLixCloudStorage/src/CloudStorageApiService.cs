/*
 * Wraps the cloud storage HTTP API: JSON requests for download and upload URLs, upload completion,
 * listing, deletion and quota go through cloudStorageHttpClient on relative "v1/..." paths, and
 * each response body is read into a typed result. Part bytes are sent with a PUT through
 * defaultHttpClient to the absolute request.Url instead. Every method checks the response status
 * with EnsureSuccessStatusCodeWithErrorBody before reading any body.
 */
using System.Net.Http.Json;
using System.Text.Json;
using EvriLix.Shared;
using EvriLix.Shared.Core;
using R3;

namespace EvriLix.CloudStorage;

internal class CloudStorageApiService(CloudStorageHttpClient cloudStorageHttpClient, DefaultHttpClient defaultHttpClient) : ICloudStorageApiService
{
    public async Task<GetObjectsUrlResponse?> GetObjectDownloadUrls(
        GetObjectsUrlRequest request,
        CancellationToken cancellationToken = default)
    {
        using HttpResponseMessage response = await cloudStorageHttpClient.PostAsJsonAsync(
            "v1/urls/downloads",
            request,
            cancellationToken);

        // The status is checked first, so an error response is never parsed as a
        // GetObjectsUrlResponse.
        await response.EnsureSuccessStatusCodeWithErrorBody();
        return await response.Content.FromJsonToObject<GetObjectsUrlResponse>(null, cancellationToken);
    }

    public async Task<PrepareUploadResponse?> GetObjectUploadUrls(
        PrepareUploadRequest request,
        CancellationToken cancellationToken = default)
    {
        using HttpResponseMessage response = await cloudStorageHttpClient.PostAsJsonAsync(
            "v1/urls/uploads",
            request,
            cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();
        return await response.Content.FromJsonToObject<PrepareUploadResponse>(null, cancellationToken);
    }

    public async Task DeleteObjects(
        DeleteObjectsRequest request,
        CancellationToken cancellationToken = default)
    {
        // Ids are joined by commas into one query parameter without escaping, so ids "a" and "b"
        // give object_ids=a,b, and an empty list gives object_ids= with no value.
        string deleteUrl = $"v1/uploaded-objects?object_ids={string.Join(',', request.ObjectIds)}";
        using HttpResponseMessage response = await cloudStorageHttpClient.DeleteAsync(deleteUrl, cancellationToken);
        await response.EnsureSuccessStatusCodeWithErrorBody();
    }

    public async Task DeleteLocker(
        DeleteLockerRequest request,
        CancellationToken cancellationToken = default)
    {
        // Unlike DeleteObjects, the query string is built from the request's own properties by
        // GetUrlWithParams, against the same "v1/uploaded-objects" path.
        string deleteUrl = "v1/uploaded-objects".GetUrlWithParams(request);
        using HttpResponseMessage response = await cloudStorageHttpClient.DeleteAsync(deleteUrl, cancellationToken);
        await response.EnsureSuccessStatusCodeWithErrorBody();
    }

    /// <summary>
    /// The body is the slice of request.Buffer from Offset for Size bytes; a slice outside the
    /// buffer makes the MemoryStream constructor throw before any request is sent.
    /// </summary>
    public async Task<string?> UploadPart(
        UploadPartRequest request,
        Observer<long> progressObserver,
        CancellationToken cancellationToken = default)
    {
        using MemoryStream stream = new(request.Buffer, request.Offset, request.Size);
        // Bytes are reported on Progress as the HTTP client reads the body from this wrapper, and
        // the subscription to progressObserver ends when the method returns.
        await using ProgressStream progressStream = new(stream);
        using IDisposable _ = progressStream.Progress.Subscribe(progressObserver);

        using StreamContent content = new(progressStream);

        using HttpResponseMessage response = await defaultHttpClient.PutAsync(request.Url, content, cancellationToken);

        // Completion is signaled once the PUT returns, even for an error status, but not if
        // PutAsync throws.
        progressObserver.OnCompleted();

        await response.EnsureSuccessStatusCodeWithErrorBody();

        // The part's result is the ETag header value, which keeps its surrounding quotes; a
        // response without an ETag throws here.
        return response.Headers.ETag!.Tag;
    }

    public async Task<CompleteUploadResponse?> CompleteUpload(
        CompleteUploadRequest request,
        CancellationToken cancellationToken = default)
    {
        using HttpResponseMessage response = await cloudStorageHttpClient.PostAsJsonAsync(
            "v1/uploaded-objects",
            request,
            cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();
        return await response.Content.FromJsonToObject<CompleteUploadResponse>(null, cancellationToken);
    }

    public async Task<GetObjectsResponse?> GetObjects(GetObjectsRequest request,
        CancellationToken cancellationToken = default)
    {
        string getUrl = "v1/uploaded-objects".GetUrlWithParams(request);
        using HttpResponseMessage response = await cloudStorageHttpClient.GetAsync(getUrl, cancellationToken);
        await response.EnsureSuccessStatusCodeWithErrorBody();
        return await response.Content.FromJsonToObject<GetObjectsResponse>(null, cancellationToken);
    }

    public async Task<GetQuotaResponse?> GetQuota(CancellationToken cancellationToken = default)
    {
        using HttpResponseMessage response = await cloudStorageHttpClient.GetAsync(
            "v1/quotas/self",
            cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();
        return await response.Content.FromJsonToObject<GetQuotaResponse>(null, cancellationToken);
    }
}
