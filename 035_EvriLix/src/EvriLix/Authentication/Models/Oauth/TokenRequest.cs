/*
 * Token exchange body, all fields required: the attempt Guid, a verifier string and an exchange
 * token.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Oauth;

internal class TokenRequest
{
    [JsonPropertyName("attempt")]
    public required Guid Attempt { get; init; }

    [JsonPropertyName("verifier")]
    public required string Verifier { get; init; }

    [JsonPropertyName("exchange_token")]
    public required string ExchangeToken { get; init; }
}
