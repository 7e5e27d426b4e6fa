/*
 * Wraps a string under a value key, the shape each user property takes.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Analytics.Models.Requests;

internal class StringObject
{
    [JsonPropertyName("value")]
    public required string Value { get; set; }
}
