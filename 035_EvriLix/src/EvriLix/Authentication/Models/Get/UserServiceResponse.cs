/*
 * JSON model of one service entry for a user, with its active flag, service id, subscription type
 * and timestamps.
 */
using System.Text.Json.Serialization;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Models.Get;

internal class UserServiceResponse
{
    [JsonPropertyName("id")]
    public required uint Id { get; init; }

    [JsonPropertyName("active")]
    public required bool Active { get; init; }

    [JsonPropertyName("service_id")]
    public required int ServiceId { get; init; }

    /// <summary>
    /// These three timestamps are required yet nullable: the JSON must contain each key, but its
    /// value may be null.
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
