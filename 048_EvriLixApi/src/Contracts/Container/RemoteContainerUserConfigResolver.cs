/*
 * Renames for a remote container user config. Four properties read fields with other names, such
 * as Nonce from ConfigNonce and Blob from Encrypted, while GUID and EncryptedSignature keep their
 * names.
 */
using System.Collections.Generic;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts.Container
{
    public class RemoteContainerUserConfigResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings => new Dictionary<string, string>
        {
            {"GUID", "GUID"},
            {"SenderKeychainId", "SenderKeychainGUID"},
            {"SenderPublicKey", "SenderEncryptionPublicKey"},
            {"Nonce", "ConfigNonce"},
            {"EncryptedSignature", "EncryptedSignature"},
            {"Blob", "Encrypted"}
        };
    }
}
