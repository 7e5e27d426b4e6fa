/*
 * Carries the four user properties sent with events, each wrapped in a StringObject so it
 * serialises as an object with a value field, including the authentication flag stored as text.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Analytics.Models.Requests;

internal class UserProperties
{
    [JsonPropertyName("app_version")]
    public required StringObject ApplicationVersion { get; set; }

    [JsonPropertyName("platform")]
    public required StringObject Platform { get; set; }

    [JsonPropertyName("geoid")]
    public required StringObject GeoId { get; set; }

    [JsonPropertyName("is_authenticated")]
    public required StringObject IsAuthenticated { get; set; }
}
