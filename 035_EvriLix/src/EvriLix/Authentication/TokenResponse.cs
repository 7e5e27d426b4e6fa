/*
 * Token reply with the user id, the access and renew tokens, and their expiry, update and creation
 * times.
 */
using System;
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class TokenResponse
    {
        [JsonPropertyName("user_id")]
        public required int UserId { get; init; }

        [JsonPropertyName("token")]
        public required string AccessToken { get; init; }

        [JsonPropertyName("renew_token")]
        public required string RenewToken { get; init; }

        [JsonPropertyName("renew_expires_at")]
        public required DateTimeOffset RenewExpiresAt { get; init; }

        [JsonPropertyName("expires_at")]
        public required DateTimeOffset ExpiresAt { get; init; }

        [JsonPropertyName("updated_at")]
        public required DateTimeOffset UpdatedAt { get; init; }

        [JsonPropertyName("created_at")]
        public required DateTimeOffset CreatedAt { get; init; }
    }

    /// <summary>
    /// Adds nothing to TokenResponse, so a renew reply is read with exactly the same fields.
    /// </summary>
    class RenewResponse : TokenResponse { }
}
