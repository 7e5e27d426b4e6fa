/*
 * Maps a share entry from the JSON keys share_id and sharee_uuid to an integer and a Guid.
 */
namespace EvriLix.Core.Communication.Models
{
    using System;
    using Newtonsoft.Json;

    public class NLCloudSharee
    {
        [JsonProperty("share_id")]
        public int ShareId { get; set; }

        [JsonProperty("sharee_uuid")]
        public Guid ShareeUuid { get; set; }
    }
}
