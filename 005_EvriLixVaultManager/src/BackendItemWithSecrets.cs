/*
 * Extends the base item model with secret material, each field bound by System.Text.Json to a
 * snake_case name, and byte arrays read and written as base64 strings.
 */
using System.Text.Json.Serialization;
using EvriLix.VaultManager.Models.Get;

namespace EvriLix.VaultManager;

internal class BackendItemWithSecrets : BackendItem
{
    [JsonPropertyName("secret")]
    public required byte[] Secret { get; init; }

    [JsonPropertyName("encrypted_secret_key")]
    public required byte[] EncryptedSecretKey { get; init; }

    [JsonPropertyName("secret_public_key")]
    public required byte[] SecretPublicKey { get; init; }

    [JsonPropertyName("secret_signature")]
    public required byte[] SecretSignature { get; init; }

    [JsonPropertyName("secret_editor_signature")]
    public required byte[] SecretEditorSignature { get; init; }

    [JsonPropertyName("value_secret_signature")]
    public required byte[] ValueSecretSignature { get; init; }

    /// <summary>
    /// Unlike the byte fields, this is a timestamp, read from and written as ISO 8601 text.
    /// </summary>
    [JsonPropertyName("secret_version")]
    public required DateTimeOffset SecretVersion { get; init; }
}
