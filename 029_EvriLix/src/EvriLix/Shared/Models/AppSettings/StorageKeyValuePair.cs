using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.AppSettings;

/// <summary>
/// A stored string value with its key, serialized as JSON properties key and value.
/// </summary>
internal class StorageKeyValuePair : StorageValue
{
    [JsonPropertyName("key")]
    public required string Key { get; init; }
}
