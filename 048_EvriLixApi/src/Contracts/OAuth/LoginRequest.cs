/*
 * Request that starts a login: a challenge, a preferred flow name, and three redirect targets for
 * login success, sign-up success and failure. All are plain strings sent under snake_case names.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.OAuth
{
    public class LoginRequest
    {
        [JsonProperty("challenge")]
        public string Challenge { get; set; }

        [JsonProperty("preferred_flow")]
        public string PreferredFlow { get; set; }
        
        [JsonProperty("login_success_redirect_uri")]
        public string LoginSuccessRedirectUri { get; set; }

        [JsonProperty("signup_success_redirect_uri")]
        public string SignUpSuccessRedirectUri { get; set; }

        [JsonProperty("failure_redirect_uri")]
        public string FailureRedirectUri { get; set; }
    }
}
