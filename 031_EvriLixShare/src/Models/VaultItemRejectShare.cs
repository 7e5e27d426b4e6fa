/*
 * Rejects shared items for one identity, whose ID is sent as "identity_key_id". Each item carries
 * its ID and action signature, with no "always" flag unlike the accept request.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemRejectShare
    {
        [JsonProperty("identity_key_id")]
        public Guid Id { get; set; }

        [JsonProperty("items")]
        public IEnumerable<VaultItemRejectShareItem> Items { get; set; }
    }

    public class VaultItemRejectShareItem
    {
        [JsonProperty("action_signature")]
        public byte[] ActionSignature { get; set; }

        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }
    }
}
