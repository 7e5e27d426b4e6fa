/*
 * Google token-exchange response; fields absent from the JSON keep their defaults.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.GoogleDrive.Contracts {
    public class GoogleAuthTokenResponse {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; } = 0;
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; } = null;
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("scope")]
        public string Scope { get; set; }
    }
}
