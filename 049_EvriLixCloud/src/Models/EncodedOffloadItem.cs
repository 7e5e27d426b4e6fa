/*
 * Maps an item id and modification time to the JSON keys id and mtime.
 */
using Newtonsoft.Json;

namespace EvriLix.Cloud.Models
{
    public class EncodedOffloadItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("mtime")]
        public long LastModifiedTimestamp { get; set; }
    }
}
