/*
 * Body passed to CreateUserIdentity: an identity id, a pending-shares flag and the full key list,
 * with the same JSON shape as VaultIdentityResponse.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Identity;

internal class VaultIdentityRequest
{
    [JsonPropertyName("identity_id")]
    public required Guid Id { get; init; }

    [JsonPropertyName("has_pending_shares")]
    public required bool HasPendingShares { get; init; }

    [JsonPropertyName("keys")]
    public required IdentityKey[] Keys { get; init; }
}
