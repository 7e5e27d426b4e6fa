/*
 * Wraps the cloud storage HTTP API as typed async calls. Listing, quota, URL and delete requests
 * go through CloudStorageHttpClient with relative "v1/..." paths. Part uploads go through
 * DefaultHttpClient as a PUT to the absolute URL carried in the request. Every call checks the
 * status with EnsureSuccessStatusCodeWithErrorBody before it reads the body, so a failed response
 * is never deserialized. Responses are disposed before each method returns.
 */
using System.Net.Http.Json;
using EvriLix.Api.Utility;
using EvriLix.CloudStorage.Contracts;
using EvriLix.CloudStorage.Models.Requests;
using EvriLix.CloudStorage.Models.Responses;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared;
using R3;

namespace EvriLix.CloudStorage.Services;

internal class CloudStorageApiService : ICloudStorageApiService
{
    private readonly CloudStorageHttpClient _cloudStorageHttpClient;
    private readonly DefaultHttpClient _defaultHttpClient;

    public CloudStorageApiService(CloudStorageHttpClient cloudStorageHttpClient, DefaultHttpClient defaultHttpClient)
    {
        _cloudStorageHttpClient = cloudStorageHttpClient;
        _defaultHttpClient = defaultHttpClient;
    }

    public async Task<GetObjectsUrlResponse> GetObjectDownloadUrls(GetObjectsUrlRequest request, CancellationToken cancellationToken = default)
    {
        using var response = await _cloudStorageHttpClient.PostAsJsonAsync("v1/urls/downloads", request, cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<GetObjectsUrlResponse>(cancellationToken: cancellationToken);
    }

    public async Task<PrepareUploadResponse> GetObjectUploadUrls(PrepareUploadRequest request, CancellationToken cancellationToken = default)
    {
        using var response = await _cloudStorageHttpClient.PostAsJsonAsync("v1/urls/uploads", request, cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<PrepareUploadResponse>(cancellationToken: cancellationToken);
    }

    public async Task DeleteObjects(DeleteObjectsRequest request, CancellationToken cancellationToken = default)
    {
        // The object ids are joined by commas into a single query value, so ids 3 and 7 give
        // "object_ids=3,7". An empty list gives "object_ids=" with nothing after it.
        var url = $"v1/uploaded-objects?object_ids={string.Join(',', request.ObjectIds)}";

        using var response = await _cloudStorageHttpClient.DeleteAsync(url, cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();
    }

    public async Task DeleteLocker(DeleteLockerRequest request, CancellationToken cancellationToken = default)
    {
        // Same path as DeleteObjects, but UrlQueryBuilder builds the query string from the
        // request's own properties.
        var url = UrlQueryBuilder.GetUrlWithParams("v1/uploaded-objects", request);

        using var response = await _cloudStorageHttpClient.DeleteAsync(url, cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();
    }

    public async Task<string> UploadPart(UploadPartRequest request, Observer<long> progressObserver, CancellationToken cancellationToken = default)
    {
        // The stream covers only the request's slice of the buffer: Size bytes starting at Offset.
        // MemoryStream wraps that range without copying it.
        using var stream = new MemoryStream(request.Buffer, request.Offset, request.Size);
        {
            await using var progressStream = new ProgressStream(stream);
            {
                // Progress reports reach the observer only while this subscription lives.
                // Disposing it at the end of the method stops any later reports.
                using var observable = progressStream.Progress.Subscribe(progressObserver);
                {
                    using var content = new StreamContent(progressStream);
                    using var response = await _defaultHttpClient.PutAsync(request.Url, content, cancellationToken);
                    // OnCompleted fires as soon as the PUT returns and before the status check.
                    // The observer therefore completes even when the upload then throws for a
                    // failed status.
                    progressObserver.OnCompleted();

                    await response.EnsureSuccessStatusCodeWithErrorBody();

                    // The part's result is the ETag header of the PUT response. Tag keeps the
                    // surrounding quotes.
                    return response.Headers.ETag.Tag;
                }
            }
        }
    }

    public async Task<CompleteUploadResponse> CompleteUpload(CompleteUploadRequest request, CancellationToken cancellationToken = default)
    {
        using var response = await _cloudStorageHttpClient.PostAsJsonAsync("v1/uploaded-objects", request, cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<CompleteUploadResponse>(cancellationToken: cancellationToken);
    }

    public async Task<GetObjectsResponse> GetObjects(GetObjectsRequest request, CancellationToken cancellationToken = default)
    {
        var url = UrlQueryBuilder.GetUrlWithParams("v1/uploaded-objects", request);

        using var response = await _cloudStorageHttpClient.GetAsync(url, cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<GetObjectsResponse>(cancellationToken: cancellationToken);
    }

    public async Task<GetQuotaResponse> GetQuota(CancellationToken cancellationToken = default)
    {
        using var response = await _cloudStorageHttpClient.GetAsync("v1/quotas/self", cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<GetQuotaResponse>(cancellationToken: cancellationToken);
    }
}
