/*
 * OAuth authorization-code request body for Google token exchange, with snake_case JSON names.
 */
using Google.Apis.Auth.OAuth2;
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.GoogleDrive.Contracts {
    public class GoogleAuthTokenRequest {
        [JsonProperty("client_id")]
        public string ClientId { get; set; }
        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("grant_type")]
        public string GrantType { get; set; }
        [JsonProperty("redirect_uri")]
        public string RedirectUri { get; set; }
        [JsonProperty("access_type")]
        public string AccessType { get; set; }

        /// <summary>
        /// Json.NET builds instances through this constructor, matching parameters to JSON names.
        /// grant_type and access_type are set here to fixed values, "authorization_code" and
        /// "offline", and the other four fields come from the arguments. "offline" is the Google
        /// OAuth setting that asks for a refresh token.
        /// </summary>
        [JsonConstructor]
        public GoogleAuthTokenRequest(string clientId, string clientSecret, string code, string redirectUri) {
            this.ClientId = clientId;
            this.ClientSecret = clientSecret;
            this.Code = code;
            this.GrantType = "authorization_code";
            this.RedirectUri = redirectUri;
            this.AccessType = "offline";
        }
    }
}
