/*
 * Pending share entry for an item and email address; DeletedAt is null when "deleted_at" is absent
 * or null.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemPendingItemResponse
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("deleted_at")]
        public DateTime? DeletedAt { get; set; }
    }
}
