using System;
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager.Models.Get;

/// <summary>
/// Item as the backend returns it with its value; ItemKey is this user's key share of the item,
/// null when the item was not shared to the user.
/// </summary>
internal class BackendItem
{
    [JsonPropertyName("id")]
    public required Guid Id { get; init; }

    [JsonPropertyName("type")]
    public required ItemType Type { get; init; }

    [JsonPropertyName("value")]
    public required byte[] Value { get; init; }

    [JsonPropertyName("encrypted_value_key")]
    public required byte[] EncryptedValueKey { get; init; }

    [JsonPropertyName("public_key")]
    public required byte[] PublicKey { get; init; }

    [JsonPropertyName("value_version")]
    public required DateTimeOffset ValueVersion { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("item_key")]
    public ReceivedVaultItemKey? ItemKey { get; init; }
}
