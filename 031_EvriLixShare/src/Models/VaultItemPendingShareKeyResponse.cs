/*
 * Share key as returned by the server. It extends VaultItemShareKey with the item, the sharer, the
 * share status, an optional update time, an encrypted secret private key and the item's ACL list;
 * VaultItemShareResponse lists these under "shares".
 */
using System;
using Newtonsoft.Json;
using EvriLix.Data.Enums;

namespace EvriLix.Share.Models
{
    public class VaultItemPendingShareKeyResponse : VaultItemShareKey
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        [JsonProperty("sharer_email")]
        public string SharerEmail { get; set; }

        [JsonProperty("sharer_identity_key_id")]
        public Guid SharerIdentityKeyId { get; set; }

        [JsonProperty("status")]
        public ItemShareStatus Status { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
        
        [JsonProperty("encrypted_secret_private_key")]
        public byte[] EncryptedSecretItemPrivateKey { get; set; }

        [JsonProperty("item_acls")]
        public AclEnum[] ItemAcls { get; set; }
    }
}
