/*
 * Names one key holder to remove; "folder_id" is omitted from the JSON when FolderId is null.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemRemoveShareKey
    {
        [JsonProperty("identity_key_id")]
        public Guid IdentityKeyId { get; set; }

        [JsonProperty("folder_id", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? FolderId { get; set; }
    }
}
