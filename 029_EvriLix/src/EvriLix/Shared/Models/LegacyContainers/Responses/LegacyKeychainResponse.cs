/*
 * Deserializes one keychain record: an identifier, a public key, encrypted private, recovery and
 * optional secret keys, an active flag, an update time and a version string.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.LegacyContainers.Responses;

internal class LegacyKeychainResponse
{
    [JsonPropertyName("guid")]
    public required Guid Guid { get; init; }

    [JsonPropertyName("public_key")]
    public required string PublicKey { get; init; }

    [JsonPropertyName("encrypted_private_key")]
    public required string EncryptedPrivateKey { get; init; }

    [JsonPropertyName("encrypted_recovery_key")]
    public required string EncryptedRecoveryKey { get; init; }

    /// <summary>
    /// This is the only optional key here, and it stays null when the JSON omits it or sends null.
    /// </summary>
    [JsonPropertyName("encrypted_secret_key")]
    public string? EncryptedSecretKey { get; init; }

    [JsonPropertyName("active")]
    public required bool Active { get; init; }

    /// <summary>
    /// This is not required, so a missing value leaves default(DateTimeOffset).
    /// </summary>
    [JsonPropertyName("updated_at")]
    public DateTimeOffset UpdatedAt { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }
}
