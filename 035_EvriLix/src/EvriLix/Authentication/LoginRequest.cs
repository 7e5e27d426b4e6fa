/*
 * Body of a login start request: a challenge, the preferred flow, and redirect URIs for login
 * success, sign-up success and failure, all required at creation.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class LoginRequest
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
}
