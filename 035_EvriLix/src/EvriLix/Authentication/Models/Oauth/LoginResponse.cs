/*
 * Login-start reply: a redirect URL, and an attempt Guid with the same JSON name as
 * TokenRequest.Attempt.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Oauth;

internal class LoginResponse
{
    [JsonPropertyName("redirect_uri")]
    public required string RedirectUrl { get; init; }

    [JsonPropertyName("attempt")]
    public required Guid AttemptId { get; init; }
}
