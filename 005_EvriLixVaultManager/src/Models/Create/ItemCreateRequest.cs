using System;
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager.Models.Create;

/// <summary>
/// Body of one new item in the create call: the encrypted value and secret, their sealed keys and
/// signatures, and the creator's key share of the item.
/// </summary>
internal class ItemCreateRequest
{
    [JsonPropertyName("item_id")]
    public required Guid ItemId { get; init; }

    [JsonPropertyName("value")]
    public required byte[] Value { get; init; }

    [JsonPropertyName("encrypted_value_key")]
    public required byte[] EncryptedValueKey { get; init; }

    [JsonPropertyName("type")]
    public required ItemType Type { get; init; }

    [JsonPropertyName("public_key")]
    public required byte[] PublicKey { get; init; }

    [JsonPropertyName("value_signature")]
    public required byte[] ValueSignature { get; init; }

    [JsonPropertyName("editor_signature")]
    public required byte[] EditorSignature { get; init; }

    [JsonPropertyName("secret")]
    public required byte[] Secret { get; init; }

    [JsonPropertyName("encrypted_secret_key")]
    public required byte[] EncryptedSecretKey { get; init; }

    [JsonPropertyName("secret_public_key")]
    public required byte[] SecretPublicKey { get; init; }

    [JsonPropertyName("secret_signature")]
    public required byte[] SecretSignature { get; init; }

    [JsonPropertyName("secret_editor_signature")]
    public required byte[] SecretEditorSignature { get; init; }

    [JsonPropertyName("value_secret_signature")]
    public required byte[] ValueSecretSignature { get; init; }

    [JsonPropertyName("dek_info")]
    public required string DekInfo { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("value_version")]
    public required DateTimeOffset ValueVersion { get; init; }

    [JsonPropertyName("secret_version")]
    public required DateTimeOffset SecretVersion { get; init; }

    [JsonPropertyName("item_key")]
    public required SentVaultItemKey ItemKey { get; init; }
}
