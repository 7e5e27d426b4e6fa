/*
 * Describes one named event inside a request; its parameters are left out of the JSON entirely
 * when null rather than written as null.
 */
using System.Text.Json.Serialization;
using EvriLix.Shared.Data;

namespace EvriLix.Analytics.Models.Requests;

internal class Event
{
    [JsonPropertyName("name")]
    public required AnalyticsEvent Name { get; set; }

    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object>? Parameters { get; set; }
}
