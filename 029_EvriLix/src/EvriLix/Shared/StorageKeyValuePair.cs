/*
 * StorageKeyValuePair inherits the required "value" property and adds a required "key", for JSON
 * storage entries.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared;

internal class StorageValue
{
    [JsonPropertyName("value")]
    public required string Value { get; init; }
}

internal class StorageKeyValuePair : StorageValue
{
    [JsonPropertyName("key")]
    public required string Key { get; init; }
}
