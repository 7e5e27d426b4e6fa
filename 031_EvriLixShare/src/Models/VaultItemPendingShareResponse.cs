/*
 * Pending share as returned by the server: the VaultItemPendingShare fields plus item ID, identity
 * key ID, optional deletion time and ACL list.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Data.Enums;

namespace EvriLix.Share.Models
{
    public class VaultItemPendingShareResponse : VaultItemPendingShare
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }
        
        [JsonProperty("identity_key_id")]
        public Guid IdentityKeyId { get; set; }

        [JsonProperty("deleted_at")]
        public DateTime? DeletedAt { get; set; }

        [JsonProperty("acls")]
        public AclEnum[] Acls { get; set; }
    }
}
