/*
 * Deserialized upload-session start response holding the session id.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class Session {
        [JsonProperty("session_id")]
        public string SessionId { get; set; }
    }
}
