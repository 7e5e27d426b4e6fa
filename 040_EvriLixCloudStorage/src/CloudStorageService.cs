/*
 * Wraps a cloud storage API service so callers pass object ids, locker ids and part counts while
 * the service builds the request objects and maps responses back through Mapper. An upload runs in
 * order: CreateUploadOperations gets part upload URLs, UploadPart sends each encrypted chunk to
 * its URL, and CompleteUpload submits the finished chunks. Listing asks the API service for the
 * first page, then follows each response's Next link with the raw HTTP client until no link
 * remains. Deleting files ignores forbidden responses, while deleting a locker lets every failure
 * through.
 */
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using EvriLix.Shared.Contracts;
using EvriLix.Shared;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.CloudStorage;

internal class CloudStorageService : ICloudStorageService
{
    private readonly ICloudStorageApiService _cloudStorageApiService;
    /// <summary>
    /// Used only to fetch the follow-up pages in both GetObjects overloads; every other call goes
    /// through the API service.
    /// </summary>
    private readonly CloudStorageHttpClient _cloudStorageHttpClient;

    public CloudStorageService(
        ICloudStorageApiService cloudStorageApiService,
        CloudStorageHttpClient cloudStorageHttpClient)
    {
        _cloudStorageApiService = cloudStorageApiService;
        _cloudStorageHttpClient = cloudStorageHttpClient;
    }
    
    public async Task<FileDownloadUrl[]> GetUrlsForFilesDownload(
        Guid[] objectIds,
        CancellationToken cancellationToken = default)
    {
        var request = new GetObjectsUrlRequest
        {
            ObjectIds = objectIds
        };
        var response = await _cloudStorageApiService.GetObjectDownloadUrls(request, cancellationToken);
        
        // Results are mapped one by one in the order of response.Downloads.
        var downloads = response.Downloads.SelectToArray(Mapper.ToFileDownloadUrl);
        
        return downloads;
    }
    
    public async Task DeleteFiles(IEnumerable<Guid> objectIds, CancellationToken cancellationToken = default)
    {
        try
        {
            var request = new DeleteObjectsRequest
            {
                ObjectIds = objectIds
            };
            
            await _cloudStorageApiService.DeleteObjects(request, cancellationToken);
        }
        catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.Forbidden)
        {
        }
    }

    public async Task DeleteLocker(Guid lockerId, CancellationToken cancellationToken = default)
    {
        var request = new DeleteLockerRequest
        {
            LockerId = lockerId
        };
        
        await _cloudStorageApiService.DeleteLocker(request, cancellationToken);
    }

    public async Task<FileUploadUrls[]> CreateUploadOperations(
        int[] partCounts,
        CancellationToken cancellationToken = default)
    {
        // Each entry of partCounts becomes one upload object asking for that many parts.
        var request = new PrepareUploadRequest
        {
            Objects = partCounts.Select(count => new UploadRequest
            {
                PartsCount = count
            })
        };
        
        var response = await _cloudStorageApiService.GetObjectUploadUrls(request, cancellationToken);
        // Checked before mapping, so result i has exactly partCounts[i] part URLs and callers can
        // pair results with inputs by index.
        ValidateUploadOperations(partCounts, response.Uploads);
        var fileUploadUrls = response.Uploads.SelectToArray(Mapper.ToFileUploadUrls);

        return fileUploadUrls;
    }

    private static void ValidateUploadOperations(int[] partCounts, UploadResponse[] uploadResponses)
    {
        // For example, partCounts [3, 1] passes only if the responses carry 3 and then 1 part
        // uploads; [1, 3] or an extra third response fails, because SequenceEqual compares both
        // order and length.
        var generatedPartCounts = uploadResponses.SelectToArray(u => u.PartUploads.Length);

        if (!partCounts.SequenceEqual(generatedPartCounts))
            throw new InvalidOperationException("Generated upload parts lengths do not match.");
    }

    public Task<string> UploadPart(
        FileChunk chunk,
        Observer<long> progressObserver,
        CancellationToken cancellationToken = default)
    {
        // Offset 0 and the full buffer length send the whole encrypted chunk as one part; the
        // progress observer and the returned string pass straight through to and from the API
        // service.
        var request = new UploadPartRequest
        {
            Url = chunk.Url,
            Buffer = chunk.EncryptedBuffer,
            Offset = 0,
            Size = chunk.EncryptedBuffer.Length
        };
        
        return _cloudStorageApiService.UploadPart(request, progressObserver, cancellationToken);
    }
    
    public async Task<CompletedUpload[]> CompleteUpload(
        UploadToComplete[] uploadsToComplete,
        CancellationToken cancellationToken = default)
    {
        // Every upload becomes one request item with its chunks mapped to completed part entries,
        // so all uploads are finished in a single call.
        var requestItems = uploadsToComplete.SelectToArray(u =>
            new CompleteRequestItem
            {
                LockerId = u.LockerId,
                UploadId = u.UploadId,
                CompletedPartUploads = u.FileChunks.SelectToArray(Mapper.ToCompletedPartRequest)
            });

        var request = new CompleteUploadRequest
        {
            Objects = requestItems
        };
        
        var response = await _cloudStorageApiService.CompleteUpload(request, cancellationToken);
        var completedUploads = response.Objects.SelectToArray(Mapper.ToCompletedUpload);

        return completedUploads;
    }

    public async Task<CompletedUpload> CompleteUpload(
        UploadToComplete uploadToComplete,
        CancellationToken cancellationToken = default)
    {
        var requestItem = new CompleteRequestItem
        {
            LockerId = uploadToComplete.LockerId,
            UploadId = uploadToComplete.UploadId,
            CompletedPartUploads = uploadToComplete.FileChunks.SelectToArray(Mapper.ToCompletedPartRequest)
        };

        var request = new CompleteUploadRequest
        {
            Objects = [requestItem]
        };
        
        var response = await _cloudStorageApiService.CompleteUpload(request, cancellationToken);
        // Only the first returned object is mapped, and First throws if the response holds none.
        var completedUpload = Mapper.ToCompletedUpload(response.Objects.First());

        return completedUpload;
    }
    
    public async IAsyncEnumerable<Guid> GetObjects(
        Guid lockerId,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Asks for pages of up to 1000 items; later pages come from the Next link rather than from
        // this request.
        var request = new GetObjectsRequest
        {
            LockerId = lockerId,
            Limit = 1000
        };
        
        var response = await _cloudStorageApiService.GetObjects(request, cancellationToken);

        foreach (var objectId in response.Items.Select(x => x.UploadedObjectId))
        {
            yield return objectId;
        }

        // Each later page is fetched from the Next link, its status is checked before the body is
        // parsed, and its ids are yielded at once, so a consumer that stops early never fetches
        // the remaining pages.
        while (response.Next is not null)
        {
            var next = await _cloudStorageHttpClient.GetAsync(response.Next, cancellationToken);
            
            await next.EnsureSuccessStatusCodeWithErrorBody();

            response = await next.Content.FromJsonToObject<GetObjectsResponse>(cancellationToken: cancellationToken);
            
            foreach (var objectId in response.Items.Select(x => x.UploadedObjectId))
            {
                yield return objectId;
            }
        }
    }

    /// <summary>
    /// With EnumeratorCancellation, a token given through WithCancellation reaches every page
    /// request.
    /// </summary>
    public async IAsyncEnumerable<Guid> GetObjects(
        Guid[] objects,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var request = new GetObjectsRequest
        {
            ObjectsIds = string.Join(',', objects),
            Limit = 200
        };
        
        var response = await _cloudStorageApiService.GetObjects(request, cancellationToken);

        foreach (var objectId in response.Items.Select(x => x.UploadedObjectId))
        {
            yield return objectId;
        }

        // Follows the same paging as the locker overload, ending when a response carries no Next
        // link.
        while (response.Next is not null)
        {
            var next = await _cloudStorageHttpClient.GetAsync(response.Next, cancellationToken);
            
            await next.EnsureSuccessStatusCodeWithErrorBody();

            response = await next.Content.FromJsonToObject<GetObjectsResponse>(cancellationToken: cancellationToken);
            
            foreach (var objectId in response.Items.Select(x => x.UploadedObjectId))
            {
                yield return objectId;
            }
        }
    }
}
