/*
 * Session id and byte offset that place an append or commit within a session.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class UploadSessionCursor {
        public UploadSessionCursor(string sessionId, ulong offset) {
            this.SessionId = sessionId;
            // The offset counts bytes already sent, starting at 0.
            this.Offset = offset;
        }

        [JsonProperty("session_id")]
        public string SessionId { get; private set; }
        [JsonProperty("offset")]
        public ulong Offset { get; private set; }
    }
}
