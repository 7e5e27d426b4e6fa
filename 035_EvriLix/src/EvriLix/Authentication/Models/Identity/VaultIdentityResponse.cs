/*
 * Vault identity with the same JSON fields as VaultIdentityRequest; the fetch and create calls
 * return these as arrays.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Identity;

internal class VaultIdentityResponse
{
    [JsonPropertyName("identity_id")]
    public required Guid Id { get; init; }

    [JsonPropertyName("has_pending_shares")]
    public required bool HasPendingShares { get; init; }

    [JsonPropertyName("keys")]
    public required IdentityKey[] Keys { get; init; }
}
