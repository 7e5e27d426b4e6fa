using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.AppSettings;

/// <summary>
/// A single stored string, possibly null, serialized under the JSON name value.
/// </summary>
internal class StorageValue
{
    [JsonPropertyName("value")]
    public required string? Value { get; init; }
}
