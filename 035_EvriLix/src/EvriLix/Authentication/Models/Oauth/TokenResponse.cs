/*
 * Token reply with the user id, an access token and a renew token, each with its own expiry time,
 * plus created and updated timestamps.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Oauth;

internal class TokenResponse
{
    [JsonPropertyName("user_id")]
    public required int UserId { get; init; }

    /// <summary>
    /// The JSON name "token" maps to AccessToken, and "renew_token" maps to RenewToken.
    /// </summary>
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
