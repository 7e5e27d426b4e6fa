/*
 * Carries a trusted pass token string together with the id of its owner.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.MultiFactorAuthentication
{
    public class TrustedPassToken
    {
        [JsonProperty("owner_id")]
        public string OwnerId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
