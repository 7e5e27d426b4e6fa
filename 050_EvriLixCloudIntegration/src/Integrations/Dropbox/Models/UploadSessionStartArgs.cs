/*
 * JSON arguments for starting a session, carrying only the close flag.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class UploadSessionStartArgs {
        public UploadSessionStartArgs(bool closeSession) {
            this.Close = closeSession;
        }
     
        [JsonProperty("close")]
        public bool Close { get; private set; }
    }
}
