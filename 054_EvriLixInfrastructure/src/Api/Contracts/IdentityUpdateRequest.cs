/*
 * Body of an identity update: the identity_id and its IdentityUpdateKey entries, serialized under
 * keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Infrastructure.Api.Contracts
{
    public class IdentityUpdateRequest
    {
        [JsonProperty("identity_id")]
        public Guid Id { get; set; }

        [JsonProperty("keys")]
        public IEnumerable<IdentityUpdateKey> Keys { get; set; }
    }
}
