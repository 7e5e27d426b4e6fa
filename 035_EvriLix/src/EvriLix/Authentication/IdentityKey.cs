/*
 * One identity key record, used inside the vault identity request and response. It holds the key
 * id, public key, encrypted private and recovery keys, their signatures, salt, dek info and
 * version.
 */
using System;
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class IdentityKey
    {
        [JsonPropertyName("identity_key_id")]
        public required Guid Id { get; set; }

        /// <summary>
        /// These byte arrays carry no converter, so System.Text.Json reads and writes them as
        /// base64 strings by default.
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
}
