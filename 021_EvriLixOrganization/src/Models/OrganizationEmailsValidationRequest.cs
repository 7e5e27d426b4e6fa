/*
 * JSON request listing emails to classify against an organization; OrganizationUuid is nullable,
 * so callers may leave it unset.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Organization.Models
{
    public class OrganizationEmailsValidationRequest
    {
        [JsonProperty("emails")]
        public IEnumerable<string> Emails { get; set; }
        
        [JsonProperty("organization_uuid")]
        public Guid? OrganizationUuid { get; set; }
    }
}
