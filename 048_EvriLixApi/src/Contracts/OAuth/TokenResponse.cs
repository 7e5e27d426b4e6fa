/*
 * Token reply extending Error.Error with a numeric user id, an access token, a renewal token, and
 * expiry, update and creation times.
 */
using System;
using EvriLix.Api.Contracts.Error;
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.OAuth
{
	public class TokenResponse : Error.Error
    {        
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("renew_token")]
        public string RenewToken { get; set; }

        /// <summary>
        /// These dates are not nullable, so a value missing from the reply is left as
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("expires_at")]
        public DateTime ExpiresAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }
    }
}
