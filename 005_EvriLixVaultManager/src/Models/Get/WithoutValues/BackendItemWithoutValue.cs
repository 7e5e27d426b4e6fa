using System;
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager.Models.Get.WithoutValues;

/// <summary>
/// Item as the backend returns it when values are not requested: BackendItem without the value.
/// </summary>
internal class BackendItemWithoutValue
{
    [JsonPropertyName("id")]
    public required Guid Id { get; init; }

    [JsonPropertyName("type")]
    public required ItemType Type { get; init; }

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
