/*
 * Verification payload carrying either a verified flag or a channel.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.UserVerification
{
    public class UserVerification
    {
        public UserVerification(bool verified)
        {
            Verified = verified;
        }

        /// <summary>
        /// A call with no arguments picks this constructor and sets the channel to email, while the
        /// bool constructor leaves Channel null.
        /// </summary>
        public UserVerification(string channel = "email")
        {
            Channel = channel;
        }

        [JsonProperty("verified")] public bool Verified { get; set; }
        [JsonProperty("channel")] public string Channel { get; set; }
    }
}
