/*
 * Reads the multi-factor authentication status string into an enum through
 * SafeStringToEnumConverter.
 */
using Newtonsoft.Json;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts.MultiFactorAuthentication
{
    public class MultiFactorAuthenticationStatusResponse
    {
        [JsonConverter(typeof(SafeStringToEnumConverter))]
        [JsonProperty("status")]
        public MultiFactorAuthenticationStatus Status { get; set; }
    }

    /// <summary>
    /// Unknown is member zero, so it is also the value Status has when never set.
    /// </summary>
    public enum MultiFactorAuthenticationStatus
    {
        Unknown,
        Enabled,
        Disabled
    }
}
