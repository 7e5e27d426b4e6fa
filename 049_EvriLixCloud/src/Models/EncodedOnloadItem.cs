/*
 * Maps an item id to the JSON key id.
 */
using Newtonsoft.Json;

namespace EvriLix.Cloud.Models
{
    public class EncodedOnloadItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
