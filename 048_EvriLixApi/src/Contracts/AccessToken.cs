/*
 * Carries an access token and its renew token, the owning user's id and their timestamps, each
 * mapped to a snake_case JSON key.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts
{
    public class AccessToken
    {
        [JsonProperty("user_id")] public int UserId { get; set; }
        /// <summary>
        /// Timestamps are nullable, so a missing or null JSON value stays null instead of becoming
        /// a default date.
        /// </summary>
        [JsonProperty("expires_at")] public DateTime? ExpiresAt { get; set; }
        [JsonProperty("renew_expires_at")] public DateTime? RenewExpiresAt { get; set; }
        [JsonProperty("updated_at")] public DateTime? UpdatedAt { get; set; }
        [JsonProperty("created_at")] public DateTime? CreatedAt { get; set; }
        [JsonProperty("token")] public string Token { get; set; }
        [JsonProperty("renew_token")] public string RenewToken { get; set; }
    }
}
