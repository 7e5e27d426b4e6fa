/*
 * Key material for the temporary link user: the identity key ID and the public key, encrypted
 * private key and private signature as base64-serialized byte arrays, plus DEK info and version
 * strings.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Share.Models.ShareLockerViaLink
{
    public class TemporaryUserKey
    {
        [JsonProperty("identity_key_id")]
        public Guid IdentityKeyId { get; set; }

        [JsonProperty("public_key")]
        public byte[] PublicKey { get; set; }

        [JsonProperty("encrypted_private_key")]
        public byte[] EncryptedPrivateKey { get; set; }

        [JsonProperty("private_signature")]
        public byte[] PrivateSignature { get; set; }
        
        [JsonProperty("dek_info")]
        public string DekInfo { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }  
    }
}
