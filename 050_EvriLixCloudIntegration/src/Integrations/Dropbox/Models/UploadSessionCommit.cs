/*
 * Commit target for an uploaded session, serialized into each batch entry.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class UploadSessionCommit {
        public UploadSessionCommit(string path) {
            this.Path = path;
            // The mode is always "add" with autorename on, so an existing file at the path is
            // never overwritten; Dropbox stores the new file under a changed name.
            this.Mode = "add";
            this.AutoRename = true;
            this.Mute = false;
            // Mute and strict_conflict are fixed to false for every commit.
            this.StrictConflict = false;
        }

        [JsonProperty("path")]
        public string Path { get; private set; }
        [JsonProperty("mode")]
        public string Mode { get; private set; }
        [JsonProperty("autorename")]
        public bool AutoRename { get; private set; }
        [JsonProperty("mute")]
        public bool Mute { get; private set; }
        [JsonProperty("strict_conflict")]
        public bool StrictConflict { get; private set; }
    }
}
