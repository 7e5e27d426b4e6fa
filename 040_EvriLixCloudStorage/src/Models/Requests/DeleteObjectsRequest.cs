/*
 * JSON body listing the GUIDs of stored objects to delete.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Requests;

internal class DeleteObjectsRequest
{
    [JsonPropertyName("object_ids")]
    public required IEnumerable<Guid> ObjectIds { get; init; }
}
