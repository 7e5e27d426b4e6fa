/*
 * Defines the JSON body posted for analytics events. The request carries a client id, a
 * microsecond timestamp, an ads flag, user properties and an event array, and each event holds a
 * name and optional parameters. User properties wrap each value in a StringObject, so each one
 * serialises as an object with a single value field.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using EvriLix.Shared.Data;

namespace EvriLix.Analytics;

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

internal class Event
{
    [JsonPropertyName(name: "name")]
    public required AnalyticsEvent Name { get; set; }

    /// <summary>
    /// Left out of the JSON when null, so an event can be sent with no params field at all.
    /// </summary>
    [JsonPropertyName(name: "params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object?>? Parameters { get; set; }
}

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

internal class StringObject
{
    [JsonPropertyName("value")]
    public required string Value { get; set; }
}
