/*
 * Maps the two secret-key members and the volume key of ContainerKeys to their JSON names.
 * IgnoreNotMapped keeps its default, so any other member is left out.
 */
using System.Collections.Generic;

using EvriLix.Core.Json;
using EvriLix.Data.Config;

namespace EvriLix.Core.LockerConfig
{
    public class ContainerKeysResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings =>
            new Dictionary<string, string>
            {
                { nameof(ContainerKeys.EncryptionSecretKey), "ContainertEncryptionSecretKey" },
                { nameof(ContainerKeys.SigningSecretKey), "ContainerSigningSecretKey" },
                { nameof(ContainerKeys.VolumeKey), nameof(ContainerKeys.VolumeKey) },
            };
    }
}
