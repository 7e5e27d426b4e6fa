/*
 * JSON shape of a tree file's thumbnail: IV, key and tag byte arrays, which System.Text.Json
 * writes as Base64, plus an optional URL.
 */
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager;

internal class TreeFileThumbnail
{
    [JsonPropertyName("iv")]
    public required byte[] IV { get; set; }

    [JsonPropertyName("key")]
    public required byte[] Key { get; set; }

    [JsonPropertyName("tag")]
    public required byte[] Tag { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }
}
