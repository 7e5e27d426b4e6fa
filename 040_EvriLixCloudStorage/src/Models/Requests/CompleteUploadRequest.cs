/*
 * JSON body for completing uploads, in which each item names a locker, the upload id from
 * preparation, and the number and ETag of every uploaded part.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Requests;

internal class CompleteUploadRequest
{
    [JsonPropertyName("creatable_objects")]
    public required IEnumerable<CompleteRequestItem> Objects { get; init; }
}

internal class CompleteRequestItem
{
    [JsonPropertyName("locker_id")]
    public required Guid LockerId { get; init; }

    [JsonPropertyName("upload_id")]
    public required string UploadId { get; init; }

    [JsonPropertyName("completed_upload_parts")]
    public required IEnumerable<CompletedPartRequest> CompletedPartUploads { get; init; }
}

internal class CompletedPartRequest
{
    /// <summary>
    /// Kept as long to match PartUploadResponse.PartNumber; Mapper fills it from a chunk's part
    /// number.
    /// </summary>
    [JsonPropertyName("part_number")]
    public required long PartNumber { get; init; }

    [JsonPropertyName("etag")]
    public required string ETag { get; init; }
}
