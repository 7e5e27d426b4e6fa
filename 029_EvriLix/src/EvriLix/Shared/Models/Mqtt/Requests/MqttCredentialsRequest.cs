/*
 * Requests MQTT credentials for an app user, and every request serializes the same constant
 * platform_id.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.Mqtt.Requests;

internal class MqttCredentialsRequest
{
    private const string _platformId = "200";

    [JsonPropertyName("app_user_uid")]
    public required string AppUserId { get; init; }

    [JsonPropertyName("platform_id")]
    public string PlatformId => _platformId;
}
