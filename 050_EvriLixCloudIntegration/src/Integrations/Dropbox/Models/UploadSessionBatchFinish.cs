/*
 * Wraps the pending commit list under the "entries" key for batch commit.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class UploadSessionBatchFinish {
        public UploadSessionBatchFinish(List<UploadSessionFinishArgs> sessions) {
            // Stores the caller's list itself, so changes to it before serialization still show
            // up.
            this.Entries = sessions;
        }

        [JsonProperty("entries")]
        public List<UploadSessionFinishArgs> Entries { get; private set; }
    }
}
