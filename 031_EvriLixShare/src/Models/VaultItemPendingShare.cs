/*
 * A share offered to an email address, with a signature, DEK info, version and ACL; the retriever
 * builds these for unmatched emails and they go into VaultItemShareRequest.Pending.
 */
using System;
using EvriLix.Data.Enums;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemPendingShare
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("signature")]
        public byte[] Signature { get; set; }

        [JsonProperty("dek_info")]
        public string DekInfo { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }  

        /// <summary>
        /// Written as the enum member name.
        /// </summary>
        [JsonProperty("acl")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AclEnum Permissions { get; set; }
    }
}
