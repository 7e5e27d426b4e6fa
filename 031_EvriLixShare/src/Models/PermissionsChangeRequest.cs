/*
 * Describes a batch of permission changes. Each entry names an item, its new ACL and an action
 * signature. Its concrete subclass adds the receiver: an identity key ID, a pending email address,
 * or an identity key ID plus folder ID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EvriLix.Data.Enums;

namespace EvriLix.Share.Models
{
    public class PermissionsChangeRequest
    {
        /// <summary>
        /// Typed as the abstract base, so on serialization each element writes its runtime
        /// subclass's receiver properties alongside the base ones.
        /// </summary>
        [JsonProperty("items")]
        public List<PermissionsChangeItemRequestBase> Items { get; set; }
    }

    public class PermissionsChangeEmailItemRequest : PermissionsChangeItemRequestBase
    {
        [JsonProperty("receiver_identity_key_id")]
        public Guid ReceiverIdentityKeyId { get; set; }
    }

    public class PermissionsChangePendingEmailItemRequest : PermissionsChangeItemRequestBase
    {
        [JsonProperty("receiver_email")]
        public string ReceiverEmail { get; set; }
    }

    public class PermissionsChangeGroupItemRequest : PermissionsChangeItemRequestBase
    {
        [JsonProperty("receiver_identity_key_id")]
        public Guid ReceiverIdentityKeyId { get; set; }

        [JsonProperty("folder_id")]
        public Guid FolderId { get; set; }
    }

    public abstract class PermissionsChangeItemRequestBase
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        /// <summary>
        /// StringEnumConverter writes the ACL as its enum member name instead of its numeric value.
        /// </summary>
        [JsonProperty("acl")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AclEnum Acl { get; set; }

        /// <summary>
        /// Newtonsoft writes byte arrays as base64 strings.
        /// </summary>
        [JsonProperty("action_signature")]
        public byte[] ActionSignature { get; set; }
    }
}
