using System;
using Newtonsoft.Json;

namespace EvriLix.Data.Models.Vault
{
    /// <summary>
    /// A changed value of an item, signed by its editor (PATCH v2/users/identities/items).
    /// </summary>
    public class VaultItemUpdateRequest
    {
        [JsonProperty("identity_id")] public Guid IdentityId { get; set; }
        [JsonProperty("id")] public Guid Id { get; set; }
        [JsonProperty("value")] public string Value { get; set; }
        [JsonProperty("value_signature")] public byte[] ValueSignature { get; set; }
        [JsonProperty("editor_signature")] public byte[] EditorSignature { get; set; }
        [JsonProperty("value_version")] public string ValueVersion { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        [JsonProperty("organization_key_uuid")] public Guid? OrganizationKeyUuid { get; set; }
        [JsonProperty("organization_encrypted_item_private_key")] public byte[] OrganizationEncryptedItemPrivateKey { get; set; }
        [JsonProperty("organization_encrypted_secret_private_key")] public byte[] OrganizationEncryptedSecretPrivateKey { get; set; }
        [JsonProperty("organization_item_signature")] public byte[] OrganizationItemSignature { get; set; }
        [JsonProperty("organization_secret_signature")] public byte[] OrganizationSecretSignature { get; set; }
    }
}
