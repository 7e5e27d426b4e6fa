/*
 * Identity update body: the identity id and its keys in the reduced IdentityKeyUpdate form,
 * without a pending-shares flag.
 */
using System;
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class VaultIdentityUpdateRequest
    {
        [JsonPropertyName("identity_id")]
        public required Guid Id { get; init; }

        [JsonPropertyName("keys")]
        public required IdentityKeyUpdate[] Keys { get; init; }
    }
}
