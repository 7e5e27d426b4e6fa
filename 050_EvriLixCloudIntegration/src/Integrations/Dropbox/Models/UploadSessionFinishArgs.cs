/*
 * Pairs a session cursor with its commit target for one queued file.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class UploadSessionFinishArgs {
        public UploadSessionFinishArgs(string sessionId, ulong offset, string path) {
            // The offset here must be the file's total size, since commit happens after all bytes
            // are sent.
            this.Cursor = new UploadSessionCursor(sessionId, offset);
            this.Commit = new UploadSessionCommit(path);
        }

        [JsonProperty("cursor")]
        public UploadSessionCursor Cursor { get; private set; }
        [JsonProperty("commit")]
        public UploadSessionCommit Commit { get; private set; }
    }
}
