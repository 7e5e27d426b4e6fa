/*
 * Wraps the storage API for downloads, deletion and listing: it forwards request models to the API
 * service and maps the replies back. Listing is exposed as async streams. The first page comes
 * from the API service, and later pages are fetched by following each response's Next link through
 * the HTTP client. Ids are yielded as each page arrives, so a consumer that stops early never
 * requests the remaining pages. The enumerator's cancellation token is passed into every page
 * request.
 */
using System.Collections.Generic;
using System.Net;
using EvriLix.CloudStorage.Contracts;
using EvriLix.CloudStorage.Helpers;
using EvriLix.CloudStorage.Models.Requests;
using EvriLix.CloudStorage.Models.Responses;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.CloudStorage.Services;

internal partial class CloudStorageService(
    ICloudStorageApiService cloudStorageApiService,
    CloudStorageHttpClient cloudStorageHttpClient
) : ICloudStorageService, EvriLix.Shared.Contracts.ICloudStorageService
{
    private readonly ICloudStorageApiService _cloudStorageApiService = cloudStorageApiService;
    /// <summary>
    /// Used to follow the Next links when paging through object lists.
    /// </summary>
    private readonly CloudStorageHttpClient _cloudStorageHttpClient = cloudStorageHttpClient;

    public async Task<FileDownloadUrl[]> GetUrlsForFilesDownload(
        Guid[] objectIds,
        CancellationToken cancellationToken = default
    )
    {
        GetObjectsUrlRequest request = new() { ObjectIds = objectIds };
        // Download URLs are mapped in the order the API returns them.
        return (await _cloudStorageApiService.GetObjectDownloadUrls(request, cancellationToken)).Downloads.SelectToArray(
            Mapper.ToFileDownloadUrl
        );
    }

    public async Task DeleteFiles(IEnumerable<Guid> objectIds, CancellationToken cancellationToken = default)
    {
        // A 403 Forbidden reply is caught and ignored, so the call completes normally. Any other
        // HTTP status or failure still propagates to the caller.
        try
        {
            await _cloudStorageApiService.DeleteObjects(
                new DeleteObjectsRequest { ObjectIds = objectIds },
                cancellationToken
            );
        }
        catch (HttpRequestException e) when (e.StatusCode is HttpStatusCode.Forbidden)
        {
        }
    }

    public async Task DeleteLocker(Guid lockerId, CancellationToken cancellationToken = default)
    {
        await _cloudStorageApiService.DeleteLocker(new DeleteLockerRequest { LockerId = lockerId }, cancellationToken);
    }

    public async IAsyncEnumerable<Guid> GetObjects(
        Guid lockerId,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken cancellationToken = default
    )
    {
        // The first page of the locker's objects is requested with a limit of 1000.
        GetObjectsRequest request = new() { LockerId = lockerId, Limit = 1000 };
        var objects = await _cloudStorageApiService.GetObjects(request, cancellationToken);

        foreach (Guid objectId in objects.Items.Select(x => x.UploadedObjectId))
        {
            yield return objectId;
        }

        // Paging continues until a response carries no Next link, and each later request uses that
        // link exactly as it was returned.
        while (objects.Next is not null)
        {
            var response = await _cloudStorageHttpClient.GetAsync(objects.Next, cancellationToken);
            // The status is checked before the body is read, so an error reply is never parsed as
            // a page.
            await response.EnsureSuccessStatusCodeWithErrorBody();
            objects = await response.Content.FromJsonToObject<GetObjectsResponse>(cancellationToken: cancellationToken);

            foreach (Guid objectId in objects.Items.Select(x => x.UploadedObjectId))
            {
                yield return objectId;
            }
        }
    }

    public async IAsyncEnumerable<Guid> GetObjects(
        Guid[] objects,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken cancellationToken = default
    )
    {
        // The ids are sent as one comma-separated string, so two ids become "id1,id2" in Guid's
        // default format. The first page is limited to 200 objects.
        GetObjectsRequest request = new()
        {
            ObjectsIds = string.Join(',', objects),
            Limit = 200,
        };
        var objectsResponse = await _cloudStorageApiService.GetObjects(request, cancellationToken);

        foreach (Guid objectId in objectsResponse.Items.Select(x => x.UploadedObjectId))
        {
            yield return objectId;
        }

        // Later pages follow the same Next-link loop as the locker overload above.
        while (objectsResponse.Next is not null)
        {
            var response = await _cloudStorageHttpClient.GetAsync(objectsResponse.Next, cancellationToken);
            await response.EnsureSuccessStatusCodeWithErrorBody();
            objectsResponse = await response.Content.FromJsonToObject<GetObjectsResponse>(
                cancellationToken: cancellationToken
            );

            foreach (Guid objectId in objectsResponse.Items.Select(x => x.UploadedObjectId))
            {
                yield return objectId;
            }
        }
    }
}
