/*
 * Share request for one item: sharer identity key ID and email, locker name, and the lists of key
 * shares and pending email shares.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemShareRequest
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        [JsonProperty("sharer_identity_key_id")]
        public Guid SharerIdentityId { get; set; }

        [JsonProperty("sharer_email")]
        public string Email { get; set; }

        [JsonProperty("locker_name")]
        public string LockerName { get; set; }

        /// <summary>
        /// Not initialized here. The aggregators call AddRange on Keys and Pending, so both must be
        /// set first, or the aggregators catch the exception and return false.
        /// </summary>
        [JsonProperty("keys")]
        public List<VaultItemShareKey> Keys { get; set; }

        [JsonProperty("pending")]
        public List<VaultItemPendingShare> Pending { get; set; }
    }
}
