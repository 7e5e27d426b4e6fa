/*
 * JSON reply with one download URL per uploaded object; the object id stays a string here, and
 * Mapper parses it into a GUID.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Responses;

internal class GetObjectsUrlResponse
{
    [JsonPropertyName("downloads")]
    public required ObjectUrlItemResponse[] Downloads { get; set; }
}

internal class ObjectUrlItemResponse
{
    [JsonPropertyName("uploaded_object_id")]
    public required string ObjectId { get; set; }

    [JsonPropertyName("url")]
    public required string DownloadUrl { get; set; }
}
