/*
 * Deserializes a server reply that carries an IP address and a time expressed as a count of
 * nanoseconds.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.Miscellaneous.Responses;

internal class ServerTimeResponse
{
    [JsonPropertyName("ip")]
    public required string IpAddress { get; init; }

    [JsonPropertyName("nanoseconds")]
    public required long TimeNanoseconds { get; init; }
}
