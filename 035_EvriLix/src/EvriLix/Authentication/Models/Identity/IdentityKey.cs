/*
 * Mutable JSON model of one key in a vault identity. It holds the public key, the private and
 * recovery keys in encrypted form with their signatures, a salt, DEK info and a version.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Identity;

internal class IdentityKey
{
    [JsonPropertyName("identity_key_id")]
    public required Guid Id { get; set; }

    /// <summary>
    /// Unlike CurrentUserResponse.Salt, these byte arrays use System.Text.Json's default byte array
    /// handling, which is Base64 text.
    /// </summary>
    [JsonPropertyName("public_key")]
    public required byte[] PublicKey { get; set; }

    [JsonPropertyName("encrypted_private_key")]
    public required byte[] EncryptedPrivateKey { get; set; }

    [JsonPropertyName("encrypted_recovery_key")]
    public required byte[] EncryptedRecoveryKey { get; set; }

    [JsonPropertyName("private_signature")]
    public required byte[] PrivateSignature { get; set; }

    [JsonPropertyName("recovery_signature")]
    public required byte[] RecoverySignature { get; set; }

    [JsonPropertyName("salt")]
    public required byte[] Salt { get; set; }

    [JsonPropertyName("dek_info")]
    public required string DekInfo { get; set; }

    [JsonPropertyName("version")]
    public required string Version { get; set; }
}
