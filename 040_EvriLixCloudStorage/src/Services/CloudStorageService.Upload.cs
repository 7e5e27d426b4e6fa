/*
 * Drives multipart uploads in three steps. CreateUploadOperations asks the storage API for part
 * URLs for each object, UploadPart sends one encrypted chunk to its URL while reporting progress,
 * and CompleteUpload commits each object's uploaded parts. The part counts that come back are
 * checked against the requested ones before any URLs are handed out, so callers can match chunks
 * to parts by position. Each method builds a request model, forwards it to the API service and
 * maps the reply through Mapper.
 */
using System;
using System.Linq;
using EvriLix.CloudStorage.Helpers;
using EvriLix.CloudStorage.Models.Requests;
using EvriLix.CloudStorage.Models.Responses;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;

namespace EvriLix.CloudStorage.Services;

internal partial class CloudStorageService
{
    /// <summary>
    /// partCounts holds one entry per object, and each object's upload is matched to its entry by
    /// position.
    /// </summary>
    public async Task<FileUploadUrls[]> CreateUploadOperations(
        int[] partCounts,
        CancellationToken cancellationToken = default
    )
    {
        PrepareUploadRequest request = new()
        {
            Objects = partCounts.Select(count => new UploadRequest { PartsCount = count }),
        };
        var uploadResponse = await _cloudStorageApiService.GetObjectUploadUrls(request, cancellationToken);
        // This runs before mapping, so a reply with the wrong part counts never reaches callers.
        ValidateUploadOperations(partCounts, uploadResponse.Uploads);

        return uploadResponse.Uploads.SelectToArray(Mapper.ToFileUploadUrls);
    }

    private static void ValidateUploadOperations(int[] partCounts, UploadResponse[] uploadResponses)
    {
        var createdPartCounts = uploadResponses.SelectToArray(u => u.PartUploads.Length);
        // SequenceEqual checks both the number of uploads and their order. Requesting [3, 1] and
        // getting back uploads with 3 and 2 parts throws, and so does getting back a single
        // upload.
        if (!partCounts.SequenceEqual(createdPartCounts))
        {
            throw new InvalidOperationException("Generated upload parts lengths do not match.");
        }
    }

    public Task<string> UploadPart(
        FileChunk chunk,
        R3.Observer<long> progressObserver,
        CancellationToken cancellationToken = default
    )
    {
        UploadPartRequest request = new()
        {
            Url = chunk.Url,
            Buffer = chunk.EncryptedBuffer,
            Offset = 0,
            Size = chunk.EncryptedBuffer.Length,
        };

        return _cloudStorageApiService.UploadPart(request, progressObserver, cancellationToken);
    }

    public async Task<CompletedUpload[]> CompleteUpload(
        UploadToComplete[] uploadsToComplete,
        CancellationToken cancellationToken = default
    )
    {
        // Each upload becomes one request item that lists its chunks as completed parts, in
        // FileChunks order.
        var completedObjectsRequest = uploadsToComplete.SelectToArray(u => new CompleteRequestItem
        {
            LockerId = u.LockerId,
            UploadId = u.UploadId,
            CompletedPartUploads = u.FileChunks.SelectToArray(Mapper.ToCompletedPartRequest),
        });

        CompleteUploadRequest request = new() { Objects = completedObjectsRequest };

        var response = await _cloudStorageApiService.CompleteUpload(request, cancellationToken);

        return response.Objects.SelectToArray(Mapper.ToCompletedUpload);
    }

    public async Task<CompletedUpload> CompleteUpload(
        UploadToComplete uploadToComplete,
        CancellationToken cancellationToken = default
    )
    {
        var request = new CompleteRequestItem
        {
            LockerId = uploadToComplete.LockerId,
            UploadId = uploadToComplete.UploadId,
            CompletedPartUploads = uploadToComplete.FileChunks.SelectToArray(Mapper.ToCompletedPartRequest),
        };

        CompleteUploadRequest uploadRequest = new() { Objects = [request] };

        // The request holds a single item, so the first mapped object is the result. First throws
        // if the response contains no objects.
        return (await _cloudStorageApiService.CompleteUpload(uploadRequest, cancellationToken)).Objects.Select(
                Mapper.ToCompletedUpload
            )
            .First();
    }
}
