using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    /// <summary>
    /// Batch-commit status: a completion tag with per-file entries, or an async job id to poll.
    /// </summary>
    public class UploadBatchResult {
        [JsonProperty(".tag")]
        public string Tag { get; set; }
        [JsonProperty("entries")]
        public List<UploadResult> Entries { get; set; }
        [JsonProperty("async_job_id")]
        public string JobId { get; set; }
    }
}
