/*
 * Deserializes the broker endpoint Uri with a username and password for the MQTT login, and all
 * three must be present.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.Mqtt.Responses;

internal class MqttCredentialsResponse
{
    [JsonPropertyName("endpoint")]
    public required Uri Endpoint { get; init; }

    [JsonPropertyName("username")]
    public required string UserName { get; init; }

    [JsonPropertyName("password")]
    public required string Password { get; init; }
}
