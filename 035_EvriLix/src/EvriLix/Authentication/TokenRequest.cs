/*
 * Token exchange request body: the login attempt id, a verifier and an exchange token, all
 * required.
 */
using System;
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class TokenRequest
    {
        [JsonPropertyName("attempt")]
        public required Guid Attempt { get; init; }

        [JsonPropertyName("verifier")]
        public required string Verifier { get; init; }

        [JsonPropertyName("exchange_token")]
        public required string ExchangeToken { get; init; }
    }
}
