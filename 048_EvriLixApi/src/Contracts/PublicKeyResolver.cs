/*
 * Maps Guid to keychain_guid rather than guid, unlike the keychain resolvers, and PublicKey to
 * public_key; only these two properties are listed.
 */
using System.Collections.Generic;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts
{
    public class PublicKeyResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings
        {
            get
            {
                return new Dictionary<string, string>
                {
                    ["Guid"] = "keychain_guid",
                    ["PublicKey"] = "public_key"
                };
            }
        }
    }
}
