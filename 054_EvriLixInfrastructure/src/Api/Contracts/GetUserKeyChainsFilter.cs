/*
 * Query filter for user keychains. Its properties serialize under bracketed filters[...] keys, and
 * the active flag starts true, so active keychains are requested unless it is changed.
 */
using Newtonsoft.Json;

namespace EvriLix.Infrastructure.Api.Contracts
{
    public class GetUserKeyChainsFilter
    {
        [JsonProperty("filters[users_keychains.guid]")]
        public string UsersKeychainsGuid { get; set; }

        [JsonProperty("filters[users_keychains.active]")]
        public bool UsersKeychainsActive { get; set; } = true;

        [JsonProperty("filters[users.email]")]
        public string UsersEmail { get; set; }
    }
}
