/*
 * Key data sent when updating an identity: the key id, the encrypted private and recovery keys
 * with their signatures, and an action signature. Public key, salt, DEK info and version are not
 * included.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Identity;

internal class IdentityKeyUpdate
{
    [JsonPropertyName("identity_key_id")]
    public required Guid Id { get; set; }

    [JsonPropertyName("encrypted_private_key")]
    public required byte[] EncryptedPrivateKey { get; set; }

    [JsonPropertyName("encrypted_recovery_key")]
    public required byte[] EncryptedRecoveryKey { get; set; }

    [JsonPropertyName("private_signature")]
    public required byte[] PrivateSignature { get; set; }

    [JsonPropertyName("recovery_signature")]
    public required byte[] RecoverySignature { get; set; }

    /// <summary>
    /// ActionSignature has no counterpart in IdentityKey.
    /// </summary>
    [JsonPropertyName("action_signature")]
    public required byte[] ActionSignature { get; set; }
}
