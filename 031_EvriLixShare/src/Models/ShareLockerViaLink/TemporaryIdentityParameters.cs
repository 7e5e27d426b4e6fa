/*
 * Settings for a shared link's temporary identity: usage limit, expiry time, description, link
 * data and link hash.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Share.Models.ShareLockerViaLink
{
    public class TemporaryIdentityParameters
    {
        [JsonProperty("usage_count_limit")]
        public int UsageCountLimit { get; set; }

        [JsonProperty("expires_at")]
        public DateTime ExpiresAt { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("link_data")]
        public string LinkData { get; set; }

        /// <summary>
        /// A byte array sent as base64, whereas ShareLockerViaLinkResponse returns LinkHash as a
        /// string.
        /// </summary>
        [JsonProperty("link_hash")]
        public byte[] LinkHash { get; set; }
    }
}
