/*
 * Deserialized locker-link details: the link's type, identity, link data, description and target
 * object, plus its expiry, usage limit and creation and update times.
 */
using Newtonsoft.Json;
using System;

namespace EvriLix.Share.Models.ShareLockerViaLink
{
    public class GetLockerLinkResponse
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("identity_id")]
        public Guid IdentityId { get; set; }

        [JsonProperty("link_data")]
        public string LinkData { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("object_id")]
        public Guid ObjectId { get; set; }

        /// <summary>
        /// Non-nullable, so a missing "expires_at" leaves DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("expires_at")]
        public DateTime ExpiresAt { get; set; }

        [JsonProperty("usage_count_limit")]
        public int UsageCountLimit { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
    }
}
