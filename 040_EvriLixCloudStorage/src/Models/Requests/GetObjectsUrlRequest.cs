/*
 * JSON body listing the uploaded object GUIDs whose download URLs are requested.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Requests;

internal class GetObjectsUrlRequest
{
    [JsonPropertyName("uploaded_object_ids")]
    public required IEnumerable<Guid> ObjectIds { get; init; }
}
