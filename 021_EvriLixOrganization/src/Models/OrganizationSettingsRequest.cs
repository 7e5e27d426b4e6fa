/*
 * Holds the organization identifier passed to GetOrganizationSettings, named organization_uuid in
 * JSON.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Organization.Models
{
    public class OrganizationSettingsRequest
    {
        [JsonProperty("organization_uuid")]
        public Guid OrganizationUuid { get; set; }
    }
}
