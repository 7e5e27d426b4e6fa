/*
 * Removes selected shares of one item: the item, an identity key ID, an action signature, and then
 * the key holders and pending email addresses to drop.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemRemoveShare
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        [JsonProperty("identity_key_id")]
        public Guid IdentityKeyId { get; set; }

        [JsonProperty("action_signature")]
        public byte[] ActionSignature { get; set; }

        [JsonProperty("keys")]
        public IEnumerable<VaultItemRemoveShareKey> Keys { get; set; }

        [JsonProperty("pending")]
        public IEnumerable<VaultItemRemoveSharePending> Pending { get; set; }
    }
}
