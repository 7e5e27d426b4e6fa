/*
 * JSON request pairing item ids with identity key ids, both sent as GUID arrays.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Organization.Models
{
    public class OrganizationGroupsRequest
    {
        [JsonProperty("item_ids")]
        public Guid[] ItemIds { get; set; }
        
        [JsonProperty("identity_key_ids")]
        public Guid[] IdentityKeyIds { get; set; }
    }
}
