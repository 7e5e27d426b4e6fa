/*
 * Maps Config members to container JSON names. The two public keys and the config version get a
 * Container prefix, while GUID, CryptoConfigVersion and Users keep their names.
 */
using System.Collections.Generic;

using EvriLix.Core.Json;
using EvriLix.Data.Config;

namespace EvriLix.Core.LockerConfig
{
    public class ConfigModelResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings =>
            new Dictionary<string, string>
            {
                { nameof(Config.GUID), nameof(Config.GUID) },
                { nameof(Config.EncryptionPublicKey), "ContainerEncryptionPublicKey" },
                { nameof(Config.SigningPublicKey), "ContainerSigningPublicKey" },
                { nameof(Config.ConfigVersion), "ContainerConfigVersion" },
                { nameof(Config.CryptoConfigVersion), nameof(Config.CryptoConfigVersion) },
                { nameof(Config.Users), nameof(Config.Users) }
            };

        public ConfigModelResolver()
        {
            // Members absent from the map are still written under their own names instead of being
            // dropped.
            IgnoreNotMapped = false;
        }
    }
}
