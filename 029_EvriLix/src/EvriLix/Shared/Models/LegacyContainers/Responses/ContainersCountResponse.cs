/*
 * Deserializes a reply holding a single integer "count" that must be present.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.LegacyContainers.Responses;

internal class ContainersCountResponse
{
    [JsonPropertyName("count")]
    public required int Count { get; init; }
}
