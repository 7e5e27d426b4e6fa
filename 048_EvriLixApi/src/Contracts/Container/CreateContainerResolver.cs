/*
 * Describes the create-container JSON shape for a ContainerPayload; each string value is a dotted
 * path into the payload.
 */
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts.Container
{
    public class CreateContainerResolver : CustomObjectResolver<ContainerPayload>
    {
        /// <summary>
        /// Keys and versions go in the nested 'container' object, for example 'guid' from
        /// Config.GUID. The encrypted user config fields sit at the top level.
        /// </summary>
        public override string JsonMapping => @"{
            'container': {
                'encryption_public_key': 'Config.EncryptionPublicKey',
                'signature_public_key': 'Config.SigningPublicKey',
                'local_user_id': 'MappingId',
                'config_version': 'Config.ConfigVersion',
                'crypto_config_version': 'Config.CryptoConfigVersion',
                'guid': 'Config.GUID'
            },
            'configuration_nonce': 'UserConfig.Nonce',
            'encrypted_blob': 'UserConfig.Blob',
            'encrypted_blob_signature': 'UserConfig.EncryptedSignature',
            'keychain_guid': 'UserConfig.SenderKeychainId'
            }";
    }
}
