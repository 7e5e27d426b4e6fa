/*
 * Deserialized error summary returned from append requests.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class UploadError {
        [JsonProperty("error_summary")]
        public string Error { get; set; }
    }
}
