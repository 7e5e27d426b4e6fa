/*
 * A user's service record read from JSON: id, active flag, service id, timestamps and subscription
 * plan.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using EvriLix.Data.Enums;

namespace EvriLix.Api.Contracts
{
    public class UserService
    {
        [JsonProperty("id")] public uint Id { get; set; }
        [JsonProperty("active")] public bool Active { get; set; }
        [JsonProperty("service_id")] public int ServiceId { get; set; }
        [JsonProperty("created_at")] public DateTime? CreatedAt { get; set; }
        [JsonProperty("updated_at")] public DateTime? UpdatedAt { get; set; }
        [JsonProperty("expires_at")] public DateTime? ExpiresAt { get; set; }

        /// <summary>
        /// The plan is written and read as the enum member's name rather than its number, through
        /// StringEnumConverter.
        /// </summary>
        [JsonProperty("subscription_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public UserPlan SubscriptionType { get; set; }
    }
}
