using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.Firestore;

/// <summary>
/// Maps an authentication response: ID and refresh tokens, expiry, user ID and an optional email.
/// ExpiresIn stays the string the JSON carries, so callers must parse it.
/// </summary>
internal class UserCredentialsResponse
{
    [JsonPropertyName("idToken")]
    public required string IdToken { get; init; }

    [JsonPropertyName("refreshToken")]
    public required string RefreshToken { get; init; }

    [JsonPropertyName("expiresIn")]
    public required string ExpiresIn { get; init; }

    [JsonPropertyName("localId")]
    public required string LocalId { get; init; }

    [JsonPropertyName("email")]
    public string? Email { get; init; }
}
