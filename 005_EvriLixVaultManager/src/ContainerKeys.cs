/*
 * Holds the three key byte arrays of a locker, read from the snake_case JSON "keys" object of
 * DecryptedLockerDefinition.
 */
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager;

internal class ContainerKeys
{
    [JsonPropertyName("container_encryption_secret_key")]
    public required byte[] EncryptionSecretKey { get; init; }

    [JsonPropertyName("container_signing_secret_key")]
    public required byte[] SigningSecretKey { get; init; }

    [JsonPropertyName("volume_key")]
    public required byte[] VolumeKey { get; init; }
}
