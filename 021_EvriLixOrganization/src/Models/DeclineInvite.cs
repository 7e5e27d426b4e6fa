/*
 * JSON body naming every organization whose invite is declined in one request.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Organization.Models
{
    public class DeclineInvite
    {
        [JsonProperty("organization_uuids")]
        public Guid[] OrganizationUuids { get; set; }
    }
}
