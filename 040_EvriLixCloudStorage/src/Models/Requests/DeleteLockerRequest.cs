/*
 * JSON body naming one locker to delete by its optional GUID.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Requests;

internal class DeleteLockerRequest
{
    [JsonPropertyName("locker_id")]
    public Guid? LockerId { get; init; }
}
