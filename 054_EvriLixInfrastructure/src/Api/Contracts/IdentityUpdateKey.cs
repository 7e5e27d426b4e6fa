/*
 * Update payload for one identity key: the identity_key_id plus the encrypted private and recovery
 * keys and their signatures. Unlike IdentityKey it has no public key, salt, dek_info or version,
 * so those fields are not sent on update.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;

namespace EvriLix.Infrastructure.Api.Contracts
{
    public class IdentityUpdateKey
    {
        [JsonProperty("identity_key_id")]
        public Guid Id { get; set; }

        [JsonProperty("encrypted_private_key")]
        public EncryptedData EncryptedPrivateKey { get; set; }

        [JsonProperty("encrypted_recovery_key")]
        public EncryptedData EncryptedRecoveryKey { get; set; }

        [JsonProperty("private_signature")]
        public byte[] PrivateSignature { get; set; }

        [JsonProperty("recovery_signature")]
        public byte[] RecoverySignature { get; set; }
    }
}
