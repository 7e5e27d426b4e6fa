/*
 * Deserialized per-file entry of a completed batch commit.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class UploadResult {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
