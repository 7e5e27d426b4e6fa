/*
 * Deserialized reply giving the endpoint URI, user name and password. All three fields must be
 * present in the JSON.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared;

internal class MqttCredentialsResponse
{
    [JsonPropertyName("endpoint")]
    public required Uri Endpoint { get; init; }

    [JsonPropertyName("username")]
    public required string UserName { get; init; }

    [JsonPropertyName("password")]
    public required string Password { get; init; }
}
