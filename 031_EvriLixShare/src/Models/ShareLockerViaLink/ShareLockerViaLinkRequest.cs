/*
 * Top-level body for sharing a locker through a link, bundling the temporary user's key, the
 * link's identity parameters and the share.
 */
using Newtonsoft.Json;

namespace EvriLix.Share.Models.ShareLockerViaLink
{
    public class ShareLockerViaLinkRequest
    {
        [JsonProperty("key")]
        public TemporaryUserKey UserKey { get; set; }

        [JsonProperty("temporary_identity_parameters")]
        public TemporaryIdentityParameters TemporaryIdentityParameters { get; set; }

        [JsonProperty("share")]
        public TemporaryShare Share { get; set; }
    }
}
