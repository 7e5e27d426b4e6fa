/*
 * Login reply that adds a redirect URI and an attempt guid to the members it inherits from
 * Error.Error.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Api.Contracts.Error;

namespace EvriLix.Api.Contracts.OAuth
{
    public class LoginResponse : Error.Error
    {
        [JsonProperty("redirect_uri")]
        public string RedirectUrl { get; set; }

        [JsonProperty("attempt")]
        public Guid AttemptId { get; set; }
    }
}
