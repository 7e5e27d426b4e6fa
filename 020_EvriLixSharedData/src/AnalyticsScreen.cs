/*
 * Serializes a screen name for analytics under the JSON key screen_name.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Data;

public class AnalyticsScreen
{
    [JsonPropertyName("screen_name")]
    public required ScreenName Screen { get; init; }
}
