/*
 * JSON arguments for appending a chunk: session cursor plus close flag.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class UploadSessionAppendArgs {
        public UploadSessionAppendArgs(string sessionId, ulong offset, bool closeSession) {
            this.Cursor = new UploadSessionCursor(sessionId, offset);
            // True only on a file's last chunk, so Dropbox accepts no further appends.
            this.Close = closeSession;
        }

        [JsonProperty("cursor")]
        public UploadSessionCursor Cursor { get; private set; }
        [JsonProperty("close")]
        public bool Close { get; private set; }
    }
}
