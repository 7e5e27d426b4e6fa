/*
 * Holds the country code read from the backend IP insights response.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Analytics.Models.Responses;

internal class IpInsightsResponse
{
    [JsonPropertyName("country_code")]
    public required string CountryCode { get; init; }
}
