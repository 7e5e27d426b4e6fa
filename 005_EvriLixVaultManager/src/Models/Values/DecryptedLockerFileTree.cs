using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager.Models.Values;

/// <summary>
/// Decrypted value of a locker's file-list item: every file and directory of the locker, the
/// icons blob and the tree version. Its shape is checked against LockerJsonSchemas.LockerFileTreeSchema.
/// </summary>
internal class DecryptedLockerFileTree
{
    [JsonPropertyName("tree")]
    public required IEnumerable<DecryptedLockerFile> Tree { get; init; }

    [JsonPropertyName("icons")]
    public TreeFileThumbnail? Icons { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }
}
