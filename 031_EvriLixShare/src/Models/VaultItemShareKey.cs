/*
 * Per-recipient share key: encrypted item and secret private keys with the signatures over them,
 * DEK info and version, the recipient's email, and an optional folder and ACL. The aggregators
 * append these to VaultItemShareRequest.Keys.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Data.Enums;

namespace EvriLix.Share.Models
{
    public class VaultItemShareKey
    {
        [JsonProperty("identity_key_id")]
        public Guid IdentityKeyId { get; set; }

        [JsonProperty("encrypted_item_private_key")]
        public byte[] EncryptedItemPrivateKey { get; set; }

        [JsonProperty("item_signature")]
        public byte[] ItemSignature { get; set; }

        [JsonProperty("sharer_signature")]
        public byte[] SharerSignature { get; set; }

        [JsonProperty("encrypted_secret_private_key")]
        public byte[] EncryptedSecretPrivateKey { get; set; }

        [JsonProperty("item_secret_signature")]
        public byte[] ItemSecretSignature { get; set; }

        [JsonProperty("secret_sharer_signature")]
        public byte[] SecretSharerSignature { get; set; }

        [JsonProperty("secret_signature")]
        public byte[] SecretSignature { get; set; }
        
        [JsonProperty("dek_info")]
        public string DekInfo { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }  

        /// <summary>
        /// UserShareRequestAggregator compares this with the recipient emails to pick out the
        /// addresses that still need a pending share.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Both optional fields are left out of the JSON when null; when present, the ACL is
        /// written as its enum member name.
        /// </summary>
        [JsonProperty("folder_id", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? FolderId { get; set; }

        [JsonProperty("acl", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AclEnum? Permissions { get; set; }
    }
}
