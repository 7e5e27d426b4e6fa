/*
 * Identity sent by CreateIdentity and returned by GetUserIdentities, holding its identity_id and
 * full IdentityKey entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Infrastructure.Api.Contracts
{
    public class VaultIdentity
    {
        [JsonProperty("identity_id")]
        public Guid Id { get; set; }

        [JsonProperty("keys")]
        public IEnumerable<IdentityKey> Keys { get; set; }
    }
}
