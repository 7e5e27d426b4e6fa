/*
 * Response to a link share, returning the link hash and the temporary user's ID, which is sent as
 * "identity_id".
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Share.Models.ShareLockerViaLink
{
    public class ShareLockerViaLinkResponse
    {
        [JsonProperty("link_hash")]
        public string LinkHash { get; set; }

        [JsonProperty("identity_id")]
        public Guid TemporaryUserId { get; set; }
    }
}
