/*
 * Update body naming an identity and its key updates, without the pending-shares flag.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Identity;

internal class VaultIdentityUpdateRequest
{
    [JsonPropertyName("identity_id")]
    public required Guid Id { get; init; }

    [JsonPropertyName("keys")]
    public required IdentityKeyUpdate[] Keys { get; init; }
}
