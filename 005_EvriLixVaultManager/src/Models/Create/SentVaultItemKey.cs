using System;
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager.Models.Create;

/// <summary>
/// The creator's key share sent with a new item: the item and secret private keys sealed to the
/// creator's public key, with their signatures; FolderId places the item under a parent.
/// </summary>
internal class SentVaultItemKey
{
    [JsonPropertyName("identity_key_id")]
    public required Guid IdentityKeyId { get; init; }

    [JsonPropertyName("encrypted_item_private_key")]
    public required byte[] EncryptedItemPrivateKey { get; init; }

    [JsonPropertyName("item_signature")]
    public required byte[] ItemSignature { get; init; }

    [JsonPropertyName("sharer_signature")]
    public required byte[] SharerSignature { get; init; }

    [JsonPropertyName("encrypted_secret_private_key")]
    public required byte[] EncryptedSecretPrivateKey { get; init; }

    [JsonPropertyName("secret_signature")]
    public required byte[] SecretSignature { get; init; }

    [JsonPropertyName("secret_sharer_signature")]
    public required byte[] SecretSharerSignature { get; init; }

    [JsonPropertyName("item_secret_signature")]
    public required byte[] ItemSecretSignature { get; init; }

    [JsonPropertyName("dek_info")]
    public required string DekInfo { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("folder_id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Guid? FolderId { get; init; }
}
