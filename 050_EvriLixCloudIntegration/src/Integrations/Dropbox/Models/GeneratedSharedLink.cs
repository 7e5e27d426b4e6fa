/*
 * Deserialized shared link: its public URL and lower-cased Dropbox path.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class GeneratedSharedLink {
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("path_lower")]
        public string PathLower { get; set; }
    }
}
