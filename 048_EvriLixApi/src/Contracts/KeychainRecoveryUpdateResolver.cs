/*
 * Same shape as the password-update table but with the encrypted recovery key in place of the
 * private key, alongside guid, dek info and version, built fresh per read.
 */
using System.Collections.Generic;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts
{
    public class KeychainRecoveryUpdateResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings
        {
            get
            {
                return new Dictionary<string, string>
                {
                    ["Guid"] = "guid",
                    ["EncryptedRecoveryKey"] = "encrypted_recovery_key",
                    ["DekInfo"] = "dek_info",
                    ["Version"] = "version"
                };
            }
        }
    }
}
