/*
 * Token request that names a login attempt guid and carries a verifier string and an exchange
 * token.
 */
using System;
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.OAuth
{
    public class TokenRequest
    {
        [JsonProperty("attempt")]
        public Guid Attempt { get; set; }

        [JsonProperty("verifier")]
        public string Verifier { get; set; }

        [JsonProperty("exchange_token")]
        public string ExchangeToken { get; set; }
    }
}
