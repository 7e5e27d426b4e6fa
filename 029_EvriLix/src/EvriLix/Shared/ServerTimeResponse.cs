/*
 * Deserialized reply holding an IP address string and a time expressed in nanoseconds.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared;

internal class ServerTimeResponse
{
    [JsonPropertyName("ip")]
    public required string IpAddress { get; init; }

    [JsonPropertyName("nanoseconds")]
    public required long TimeNanoseconds { get; init; }
}
