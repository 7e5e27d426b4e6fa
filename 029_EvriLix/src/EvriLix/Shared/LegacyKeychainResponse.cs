/*
 * Deserializes a keychain record from snake_case JSON. Every required member must be present in
 * the payload. EncryptedSecretKey may be absent or null, and UpdatedAt takes DateTimeOffset's
 * default when it is missing.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared;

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

	[JsonPropertyName("encrypted_secret_key")]
	public string? EncryptedSecretKey { get; init; }

	[JsonPropertyName("active")]
	public required bool Active { get; init; }

	[JsonPropertyName("updated_at")]
	public DateTimeOffset UpdatedAt { get; init; }

	[JsonPropertyName("version")]
	public required string Version { get; init; }
}
