/*
 * Query body that fetches the items of one identity, filtered by item type, with integer flags for
 * deleted items and secrets.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Data.Enums;

namespace EvriLix.Api.Contracts.Items
{
    public class GetItemsRequest
    {
        [JsonProperty("identity_id")]
        public Guid IdentityId { get; set; }

        [JsonProperty("type")]
        public ItemType[] ItemType { get; set; }

        [JsonProperty("with_deleted")]
        public int WithDeletedItems { get; set; }

        /// <summary>
        /// Starts at 1, while WithDeletedItems starts at 0.
        /// </summary>
        [JsonProperty("with_secrets")]
        public int WithSecrets { get; set; } = 1;
    }
}
