/*
 * JSON reply to preparing uploads, giving for each upload an id and a numbered URL for every part.
 * Mapper turns each upload into FileUploadUrls.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Responses;

internal class PrepareUploadResponse
{
    [JsonPropertyName("uploads")]
    public required UploadResponse[] Uploads { get; init; }
}

internal class UploadResponse
{
    [JsonPropertyName("upload_id")]
    public required string UploadId { get; init; }

    [JsonPropertyName("upload_parts")]
    public required PartUploadResponse[] PartUploads { get; init; }
}

internal class PartUploadResponse
{
    /// <summary>
    /// Long here; Mapper narrows it to int for FileChunk.
    /// </summary>
    [JsonPropertyName("part_number")]
    public required long PartNumber { get; init; }

    [JsonPropertyName("url")]
    public required string Url { get; init; }
}
