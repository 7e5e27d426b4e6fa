/*
 * JSON body for accepting an invite: the key chain's identity id plus the target organization's
 * UUID.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Organization.Models
{
    public class AcceptInvite
    {
        [JsonProperty("identity_key_id")]
        public Guid IdentityKeyId { get; set; }

        [JsonProperty("organization_uuid")]
        public Guid OrganizationUuid { get; set; }
    }
}
