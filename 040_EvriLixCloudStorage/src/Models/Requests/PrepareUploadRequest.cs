/*
 * JSON body asking for one upload per item, where each item states how many parts it will be sent
 * in.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Requests;

internal class PrepareUploadRequest
{
    [JsonPropertyName("uploadable_objects")]
    public required IEnumerable<UploadRequest> Objects { get; init; }
}

internal class UploadRequest
{
    [JsonPropertyName("parts_count")]
    public required long PartsCount { get; init; }
}
