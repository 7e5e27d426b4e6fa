/*
 * Deserialisation target for the IP insights reply, reading only its country_code field.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Analytics;

internal class IpInsightsResponse
{
    [JsonPropertyName(name: "country_code")]
    public required string CountryCode { get; init; }
}
