using System;
using System.Text.Json.Serialization;
using EvriLix.Shared.Data;

namespace EvriLix.VaultManager.Models.Values;

/// <summary>
/// One entry of a decrypted file tree. Directories carry no crypto fields and no Url; ModTime and
/// Url are settable so the tree processors can repair them in place.
/// </summary>
internal class DecryptedLockerFile
{
    [JsonPropertyName("id")]
    public required Guid Id { get; init; }

    [JsonPropertyName("checksum")]
    public string? Checksum { get; init; }

    [JsonPropertyName("is_deleted")]
    public required bool IsDeleted { get; init; }

    [JsonPropertyName("iv")]
    public byte[]? IV { get; init; }

    [JsonPropertyName("key")]
    public byte[]? Key { get; init; }

    [JsonPropertyName("mod_time")]
    public required long ModTime { get; set; }

    [JsonPropertyName("path")]
    public required string Path { get; init; }

    [JsonPropertyName("size")]
    public required long Size { get; init; }

    [JsonPropertyName("tag")]
    public byte[]? Tag { get; init; }

    [JsonPropertyName("type")]
    public required LockerItemType Type { get; init; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    [JsonPropertyName("thumbnail")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public TreeFileThumbnail? Thumbnail { get; init; }
}
