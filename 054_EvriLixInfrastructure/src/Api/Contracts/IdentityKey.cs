/*
 * JSON shape of one identity key exchanged with the API. The snake_case wire names are set
 * explicitly, so renaming a property leaves the payload unchanged.
 */
using Newtonsoft.Json;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;
using System;

namespace EvriLix.Infrastructure.Api.Contracts
{
    public class IdentityKey
    {
        [JsonProperty("identity_key_id")]
        public Guid Id { get; set; }

        [JsonProperty("public_key")]
        public byte[] PublicKey { get; set; }

        [JsonProperty("encrypted_private_key")]
        public EncryptedData EncryptedPrivateKey { get; set; }

        [JsonProperty("encrypted_recovery_key")]
        public EncryptedData EncryptedRecoveryKey { get; set; }

        /// <summary>
        /// Newtonsoft's default converter writes the signature and salt byte arrays as base64
        /// strings.
        /// </summary>
        [JsonProperty("private_signature")]
        public byte[] PrivateSignature { get; set; }

        [JsonProperty("recovery_signature")]
        public byte[] RecoverySignature { get; set; }

        [JsonProperty("salt")]
        public byte[] Salt { get; set; }

        /// <summary>
        /// These are the only members annotated nullable, so a payload may leave out dek_info and
        /// version.
        /// </summary>
        [JsonProperty("dek_info")]
        public string? DekInfo { get; set; }

        [JsonProperty("version")]
        public string? Version { get; set; }
    }
}
