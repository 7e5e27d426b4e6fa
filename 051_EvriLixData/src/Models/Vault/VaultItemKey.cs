using System;
using Newtonsoft.Json;

namespace EvriLix.Data.Models.Vault
{
    /// <summary>
    /// The user's key to a new item: the item's private keys sealed to the user's identity key, and
    /// the signatures over them.
    /// </summary>
    public class VaultItemKey
    {
        [JsonProperty("identity_key_id")] public Guid IdentityKeyId { get; set; }
        [JsonProperty("folder_id")] public Guid? FolderId { get; set; }
        [JsonProperty("encrypted_item_private_key")] public byte[] EncryptedItemPrivateKey { get; set; }
        [JsonProperty("item_signature")] public byte[] ItemSignature { get; set; }
        [JsonProperty("sharer_signature")] public byte[] SharerSignature { get; set; }
        [JsonProperty("encrypted_secret_private_key")] public byte[] EncryptedSecretPrivateKey { get; set; }
        [JsonProperty("secret_signature")] public byte[] SecretSignature { get; set; }
        [JsonProperty("item_secret_signature")] public byte[] ItemSecretSignature { get; set; }
        [JsonProperty("secret_sharer_signature")] public byte[] SecretSharerSignature { get; set; }
        [JsonProperty("dek_info")] public string DekInfo { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
    }
}
