/*
 * Deserialized OAuth token-exchange response from Dropbox.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class TokenResponse {
        [JsonProperty("access_token")]
        public string Token { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("account_id")]
        public string AccountId { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        /// <summary>
        /// Filled only on failed exchanges, which GetTokenByCode turns into an exception when
        /// non-blank.
        /// </summary>
        [JsonProperty("error_description")]
        public string Error { get; set; }
    }
}
