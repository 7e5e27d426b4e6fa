/*
 * Gives a property resolver its renames for the container config and share list reply, pairing
 * each left-hand property name with the snake_case JSON name on the right.
 */
using System.Collections.Generic;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts.Container
{
    public class ContainerConfigAndShareListItemsResolver : SimplePropertyResolver
    {
        /// <summary>
        /// The expression body builds a new dictionary each time PropertyMappings is read.
        /// </summary>
        public override Dictionary<string, string> PropertyMappings => new Dictionary<string, string>
        {
            {"EncryptedContainerShareListItems", "encrypted_container_share_list_items"},
            {"EncryptedUserContainerConfig", "encrypted_user_container_config"},
            {"ContainerEncryptionPublicKey", "container_encryption_public_key"},
            {"SignaturePublicKey", "signature_public_key"},
            {"ContainerConfigVersion", "container_config_version"},
            {"CryptoConfigVersions", "crypto_config_version"}
        };
    }
}
