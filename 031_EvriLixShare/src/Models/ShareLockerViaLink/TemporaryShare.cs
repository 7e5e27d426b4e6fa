/*
 * Share payload for a link-based share: the item being shared, the sharer's identity key ID and
 * email, and the share key under "key".
 */
using System;
using EvriLix.Core.Extensions;
using EvriLix.Data.Models.Vault.Keys;
using Newtonsoft.Json;

namespace EvriLix.Share.Models.ShareLockerViaLink
{
    public class TemporaryShare
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        [JsonProperty("sharer_identity_key_id")]
        public Guid SharerIdentityKeyId { get; set; }

        [JsonProperty("sharer_email")]
        public string SharerEmail { get; set; }

        [JsonProperty("key")]
        public VaultItemShareKey Key { get; set; }
    }
}
