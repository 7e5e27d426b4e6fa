/*
 * Request body tying an app user id to a platform id and an optional pns id and token.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts
{
    public class OptInRequestData
    {
        public OptInRequestData(string appUserId)
        {
            AppUserId = appUserId;
            // Every instance starts with this fixed platform id, while PnsId and PnsToken stay
            // null until set.
            PlatformId = "200";
        }

        [JsonProperty("app_user_uid")] public string AppUserId { get; set; }

        [JsonProperty("platform_id")] public string PlatformId { get; set; }

        [JsonProperty("pns_id")] public string PnsId { get; set; }

        [JsonProperty("pns_token")] public string PnsToken { get; set; }
    }
}
