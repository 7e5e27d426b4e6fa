/*
 * Accepts shared items for one identity, whose ID is sent as "identity_key_id". Each item carries
 * its ID, an action signature and an "always" flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemAcceptShare
    {
        [JsonProperty("identity_key_id")]
        public Guid Id { get; set; }

        [JsonProperty("items")]
        public IEnumerable<VaultItemAcceptShareItem> Items { get; set; }
    }

    public class VaultItemAcceptShareItem
    {
        [JsonProperty("action_signature")]
        public byte[] ActionSignature { get; set; }

        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }
        
        [JsonProperty("always")]
        public bool Always { get; set; }  
    }
}
