/*
 * Login start reply holding the redirect URL to open and the attempt id.
 */
using System;
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class LoginResponse
    {
        [JsonPropertyName("redirect_uri")]
        public required string RedirectUrl { get; init; }

        [JsonPropertyName("attempt")]
        public required Guid AttemptId { get; init; }
    }
}
