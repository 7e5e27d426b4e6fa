/*
 * Deserialized list of shared links under the "links" JSON key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class SharedLinkMetadata {
        [JsonProperty("links")]
        public IEnumerable<GeneratedSharedLink> Links { get; set; }
    }
}
