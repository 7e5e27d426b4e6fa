/*
 * One service entry of a user, with its id, active flag, service id, timestamps and subscription
 * type.
 */
using System;
using System.Text.Json.Serialization;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication
{
    class UserServiceResponse
    {
        [JsonPropertyName("id")]
        public required uint Id { get; init; }

        [JsonPropertyName("active")]
        public required bool Active { get; init; }

        [JsonPropertyName("service_id")]
        public required int ServiceId { get; init; }

        /// <summary>
        /// Required but nullable: the key must be present in the JSON, yet its value may be null.
        /// The same holds for UpdatedAt and ExpiresAt.
        /// </summary>
        [JsonPropertyName("created_at")]
        public required DateTimeOffset? CreatedAt { get; init; }

        [JsonPropertyName("updated_at")]
        public required DateTimeOffset? UpdatedAt { get; init; }

        [JsonPropertyName("expires_at")]
        public required DateTimeOffset? ExpiresAt { get; init; }

        [JsonPropertyName("subscription_type")]
        public required UserSubscriptionType SubscriptionType { get; init; }
    }
}
