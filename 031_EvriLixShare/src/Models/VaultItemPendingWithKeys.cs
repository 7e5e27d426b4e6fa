/*
 * Pending item for an email address, with its sharer's email, creation time, optional deletion
 * time and the public keys with trust data for that address.
 */
using System;
using System.Collections.Generic;
using EvriLix.Data.Models.Vault.Keys;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemPendingWithKeys
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("sharer_email")]
        public string SharerEmail { get; set; }

        /// <summary>
        /// Nullable while CreatedAt is not, so only the deletion time may be absent.
        /// </summary>
        [JsonProperty("deleted_at")]
        public DateTime? DeletedAt { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("keys")]
        public IEnumerable<PublicKeysWithTrust> Keys { get; set; }
    }
}
