/*
 * Gives the base resolver its property-name table for creating a keychain, mapping each C#
 * property name to its snake_case JSON key across keys, recovery data, state and version.
 */
using System.Collections.Generic;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts
{
    public class KeychainCreateResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings
        {
            get
            {
                // A fresh dictionary is built on every read, so a change one caller makes to it is
                // not seen by the next read.
                return new Dictionary<string, string>
                {
                    ["Guid"] = "guid",
                    ["PublicKey"] = "public_key",
                    ["EncryptedPrivateKey"] = "encrypted_private_key",
                    ["EncryptedRecoveryKey"] = "encrypted_recovery_key",
                    ["DekInfo"] = "dek_info",
                    ["Active"] = "active",
                    ["UpdatedAt"] = "updated_at",
                    ["KeychainGuid"] = "keychain_guid",
                    ["Version"] = "version"
                };
            }
        }
    }
}
