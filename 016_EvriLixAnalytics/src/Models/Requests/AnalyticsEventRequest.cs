/*
 * Defines the JSON body posted to the collect endpoint, with snake_case names set by attributes;
 * every property is required, so callers must set all five when constructing it.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Analytics.Models.Requests;

internal class AnalyticsEventRequest
{
    [JsonPropertyName("client_id")]
    public required Guid ClientId { get; set; }

    [JsonPropertyName("timestamp_micros")]
    public required long Timestamp { get; set; }

    [JsonPropertyName("non_personalized_ads")]
    public required bool NonPersonalizedAds { get; set; }

    [JsonPropertyName("user_properties")]
    public required UserProperties UserProperties { get; set; }

    [JsonPropertyName("events")]
    public required Event[] Events { get; set; }
}
