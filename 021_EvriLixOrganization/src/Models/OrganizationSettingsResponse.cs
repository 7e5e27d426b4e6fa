/*
 * Maps the organization settings JSON. It holds the whitelisted domains list, flags for guest
 * sharing, vault export and two-factor by role (owner, admin, user), and the auto-lock value,
 * which is kept as a string.
 */
using Newtonsoft.Json;

namespace EvriLix.Organization.Models
{
    public class OrganizationSettingsResponse
    {
        [JsonProperty("whitelisted_domains")]
        public string[] WhitelistedDomains { get; set; }

        [JsonProperty("guest_sharing")]
        public bool GuestSharing { get; set; }

        [JsonProperty("export_vault")]
        public bool ExportVault { get; set; }

        [JsonProperty("owner_2fa")]
        public bool Owner2Fa { get; set; }

        [JsonProperty("admin_2fa")]
        public bool Admin2Fa { get; set; }

        [JsonProperty("user_2fa")]
        public bool User2Fa { get; set; }

        [JsonProperty("auto_lock")]
        public string AutoLock { get; set; }
    }
}
