using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.Firestore;

/// <summary>
/// A request body whose only property always asks for a secure token to be returned.
/// </summary>
internal class SignUpNewUserRequest
{
    [JsonPropertyName("returnSecureToken")]
    public bool ReturnSecureToken { get; } = true;
}
