/*
 * Query for one page of up to Limit objects, optionally narrowed to a locker or to given object
 * ids, and continued by Cursor.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Requests;

public record GetObjectsRequest
{
    [JsonPropertyName("locker_id")]
    public Guid? LockerId { get; init; }

    [JsonPropertyName("objects_ids")]
    public string? ObjectsIds { get; init; }

    [JsonPropertyName("cursor")]
    public string? Cursor { get; init; }

    [JsonPropertyName("limit")]
    public required int Limit { get; init; }
}
