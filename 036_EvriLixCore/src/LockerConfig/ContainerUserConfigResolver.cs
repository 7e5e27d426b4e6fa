/*
 * Maps ContainerUserConfig members to their JSON names, for example SenderKeychainId to
 * SenderKeychainGUID, Nonce to ConfigNonce and Blob to ContainerKeys. IgnoreNotMapped keeps its
 * default, so any member not listed is omitted from the JSON.
 */
using System.Collections.Generic;

using EvriLix.Core.Json;
using EvriLix.Data.Config;

namespace EvriLix.Core.LockerConfig
{
    public class ContainerUserConfigResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings =>
            new Dictionary<string, string>
            {
                { nameof(ContainerUserConfig.GUID), nameof(ContainerUserConfig.GUID) },
                { nameof(ContainerUserConfig.SenderKeychainId), "SenderKeychainGUID" },
                { nameof(ContainerUserConfig.SenderPublicKey), "SenderEncryptionPublicKey" },
                { nameof(ContainerUserConfig.Nonce), "ConfigNonce" },
                { nameof(ContainerUserConfig.EncryptedSignature), nameof(ContainerUserConfig.EncryptedSignature) },
                { nameof(ContainerUserConfig.Blob), "ContainerKeys" }
            };
    }
}
