/*
 * Deserialized space-usage response that CheckForAvailableSpaceOnCloud uses to work out free
 * space, with both account-level and allocation-level used counts.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class SpaceUsage {
        [JsonProperty("used")]
        public ulong Used { get; set; }
        [JsonProperty("allocation")]
        public Allocation Allocation { get; set; }
    }
    public class Allocation {
        [JsonProperty(".tag")]
        public string Tag { get; set; }
        [JsonProperty("allocated")]
        public ulong Allocated { get; set; }

        [JsonProperty("used")]
        public ulong Used { get; set; }

        [JsonProperty("user_within_team_space_allocated")]
        public ulong AllocatedTeamSpace { get; set; }

        /// <summary>
        /// Not serialized; true only when the allocation tag is exactly "individual", and any other
        /// tag takes the team branch.
        /// </summary>
        [JsonIgnore]
        public bool IsIndividual => Tag == "individual";
    }
}
