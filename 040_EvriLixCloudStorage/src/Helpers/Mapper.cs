/*
 * Converts storage API response items into shared data models, and finished chunks into completion
 * request parts. ToFileUploadUrls maps each part of an upload through TransformUploadPartModel
 * into an array of FileChunk. ToCompletedPartRequest later turns those chunks back into the number
 * and ETag pairs that a completion request sends.
 */
using EvriLix.CloudStorage.Models.Requests;
using EvriLix.CloudStorage.Models.Responses;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;

namespace EvriLix.CloudStorage.Helpers;

internal static class Mapper
{
    public static FileDownloadUrl ToFileDownloadUrl(ObjectUrlItemResponse response)
    {
        return new FileDownloadUrl
        {
            ObjectId = Guid.Parse(response.ObjectId),
            Url = response.DownloadUrl,
        };
    }

    public static FileUploadUrls ToFileUploadUrls(UploadResponse response)
    {
        return new FileUploadUrls
        {
            UploadId = response.UploadId,
            FileParts = response.PartUploads.SelectToArray(TransformUploadPartModel),
        };
    }

    public static CompletedPartRequest ToCompletedPartRequest(FileChunk filePart)
    {
        return new CompletedPartRequest
        {
            ETag = filePart.ETag,
            PartNumber = filePart.PartNumber,
        };
    }

    /// <summary>
    /// ETag is left unset here, so ToCompletedPartRequest copies whatever ETag the chunk holds by
    /// the time the part is completed.
    /// </summary>
    private static FileChunk TransformUploadPartModel(PartUploadResponse partUploadResponse)
    {
        return new FileChunk
        {
            PartNumber = (int)partUploadResponse.PartNumber,
            Url = partUploadResponse.Url,
        };
    }

    public static CompletedUpload ToCompletedUpload(CompleteUploadItemResponse itemResponse)
    {
        return new CompletedUpload
        {
            UploadedObjectId = itemResponse.UploadedObjectId,
            UploadId = itemResponse.UploadId,
        };
    }
}
