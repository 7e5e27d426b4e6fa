/*
 * Request for a locker link, identified by the shared object's ID and a type string.
 */
using Newtonsoft.Json;
using System;

namespace EvriLix.Share.Models.ShareLockerViaLink
{
    public class GetLockerLinkRequest
    {
        [JsonProperty("object_id")]
        public Guid ObjectId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
