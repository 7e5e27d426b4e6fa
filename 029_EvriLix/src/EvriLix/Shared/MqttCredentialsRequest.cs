/*
 * Request body pairing the app user ID with a constant "platform_id" value.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared;

internal class MqttCredentialsRequest
{
    [JsonPropertyName("app_user_uid")]
    public required string AppUserId { get; init; }

    [JsonPropertyName("platform_id")]
    public string PlatformId => "200";
}
