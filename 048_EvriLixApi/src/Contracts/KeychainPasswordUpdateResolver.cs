/*
 * Maps only guid, encrypted private key, dek info and version to their JSON keys, a narrower table
 * than the keychain-create one, and returns a new dictionary on each read.
 */
using System.Collections.Generic;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts
{
    public class KeychainPasswordUpdateResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings
        {
            get
            {
                return new Dictionary<string, string>
                {
                    ["Guid"] = "guid",
                    ["EncryptedPrivateKey"] = "encrypted_private_key",
                    ["DekInfo"] = "dek_info",
                    ["Version"] = "version"
                };
            }
        }
    }
}
