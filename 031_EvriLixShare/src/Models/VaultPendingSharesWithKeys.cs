/*
 * Query for pending shares: the share status as its enum name, optional sharer and receiver user
 * IDs, and whether keys are included.
 */
using System;
using EvriLix.Data.Enums;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultPendingSharesWithKeys
    {
        [JsonProperty("type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ItemShareStatus Type { get; set; }

        /// <summary>
        /// Both user IDs are left out of the JSON when null, so the query can omit either one.
        /// </summary>
        [JsonProperty("sharer_user_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? SharerUserId { get; set; }

        [JsonProperty("receiver_user_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? ReceiverUserId { get; set; }

        [JsonProperty("with_keys")]
        public bool IncludeKeys { get; set; }
    }
}
