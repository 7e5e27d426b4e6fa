/*
 * Update form of an identity key. It keeps the id, encrypted keys and their signatures, leaves out
 * the public key, salt, dek info and version, and adds an action signature.
 */
using System;
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class IdentityKeyUpdate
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
        /// This is the only field here that IdentityKey does not have.
        /// </summary>
        [JsonPropertyName("action_signature")]
        public required byte[] ActionSignature { get; set; }
    }
}
