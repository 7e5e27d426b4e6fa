/*
 * Login-start request body. It holds a challenge, a preferred flow name and one redirect URI for
 * each outcome: login success, sign-up success and failure. These three fields match the URI sets
 * in UriConstants.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Oauth;

internal class LoginRequest
{
    [JsonPropertyName("challenge")]
    public required string Challenge { get; init; }

    [JsonPropertyName("preferred_flow")]
    public required string PreferredFlow { get; init; }

    [JsonPropertyName("login_success_redirect_uri")]
    public required string LoginSuccessRedirectUri { get; init; }

    [JsonPropertyName("signup_success_redirect_uri")]
    public required string SignUpSuccessRedirectUri { get; init; }

    [JsonPropertyName("failure_redirect_uri")]
    public required string FailureRedirectUri { get; init; }
}
