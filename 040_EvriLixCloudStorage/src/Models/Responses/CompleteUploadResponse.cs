/*
 * JSON reply to completing uploads that pairs each upload id with the GUID of the object it
 * produced; Mapper turns each item into a CompletedUpload.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Responses;

internal class CompleteUploadResponse
{
    [JsonPropertyName("uploaded_objects")]
    public required CompleteUploadItemResponse[] Objects { get; init; }
}

internal class CompleteUploadItemResponse
{
    [JsonPropertyName("upload_id")]
    public required string UploadId { get; init; }

    [JsonPropertyName("uploaded_object_id")]
    public required Guid UploadedObjectId { get; init; }
}
