using System;
using Newtonsoft.Json;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Vault
{
    /// <summary>
    /// A new vault item as the API creates it (v2/users/identities/items): its value and secret,
    /// each sealed with its own item key pair and signed, and the user's key to the item.
    /// </summary>
    public class VaultItem
    {
        [JsonProperty("id")] public Guid Id { get; set; }
        [JsonProperty("type")] public ItemType Type { get; set; }
        [JsonProperty("value")] public string Value { get; set; }
        [JsonProperty("value_version")] public string ValueVersion { get; set; }
        [JsonProperty("encrypted_value_key")] public byte[] EncryptedValueKey { get; set; }
        [JsonProperty("public_key")] public byte[] PublicKey { get; set; }
        [JsonProperty("value_signature")] public byte[] ValueSignature { get; set; }
        [JsonProperty("editor_signature")] public byte[] EditorSignature { get; set; }
        [JsonProperty("secret")] public string Secret { get; set; }
        [JsonProperty("secret_version")] public string SecretVersion { get; set; }
        [JsonProperty("encrypted_secret_key")] public byte[] EncryptedSecretKey { get; set; }
        [JsonProperty("secret_public_key")] public byte[] SecretPublicKey { get; set; }
        [JsonProperty("secret_signature")] public byte[] SecretSignature { get; set; }
        [JsonProperty("secret_editor_signature")] public byte[] SecretEditorSignature { get; set; }
        [JsonProperty("value_secret_signature")] public byte[] ValueSecretSignature { get; set; }
        [JsonProperty("dek_info")] public string DekInfo { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        [JsonProperty("key")] public VaultItemKey NewItemKey { get; set; }
        [JsonProperty("organization_key_uuid")] public Guid? OrganizationKeyUuid { get; set; }
        [JsonProperty("organization_encrypted_item_private_key")] public byte[] OrganizationEncryptedItemPrivateKey { get; set; }
        [JsonProperty("organization_item_signature")] public byte[] OrganizationItemSignature { get; set; }
        [JsonProperty("organization_encrypted_secret_private_key")] public byte[] OrganizationEncryptedSecretPrivateKey { get; set; }
        [JsonProperty("organization_secret_signature")] public byte[] OrganizationSecretSignature { get; set; }
        [JsonProperty("organization_key")] public VaultItemKey OrganizationKey { get; set; }
    }
}
