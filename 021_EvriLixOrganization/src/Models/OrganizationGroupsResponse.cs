/*
 * Maps one page of a paged groups response: the group items, the current page number and the page
 * count. These are read from the items, page and pages JSON fields.
 */
using Newtonsoft.Json;
using EvriLix.Data.Models.Vault;

namespace EvriLix.Organization.Models
{
    public class OrganizationGroupsResponse
    {
        [JsonProperty("items")]
        public System.Collections.Generic.IEnumerable<VaultGroupItem> Groups { get; set; }

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("pages")]
        public int Pages { get; set; }
    }
}
