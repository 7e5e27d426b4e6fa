/*
 * Identity returned by the vault, shaped exactly like VaultIdentityRequest: id, pending-shares
 * flag and full identity keys.
 */
using System;
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class VaultIdentityResponse
    {
        [JsonPropertyName("identity_id")]
        public required Guid Id { get; init; }

        [JsonPropertyName("has_pending_shares")]
        public required bool HasPendingShares { get; init; }

        [JsonPropertyName("keys")]
        public required IdentityKey[] Keys { get; init; }
    }
}
