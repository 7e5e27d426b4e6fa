/*
 * Removes all shares of one item for the given identity key ID, sent with an action signature.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemRemoveAllShares
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        [JsonProperty("identity_key_id")]
        public Guid IdentityKeyId { get; set; }

        [JsonProperty("action_signature")]
        public byte[] ActionSignature { get; set; }
    }
}
