/*
 * Describes the share-container JSON shape for a SharePayload, using paths into its Share and
 * UserConfig members.
 */
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts.Container
{
    public class ShareContainerResolver : CustomObjectResolver<SharePayload>
    {
        /// <summary>
        /// Only the local user id and the guid go under 'container'; the guid comes from
        /// UserConfig, not from Share.
        /// </summary>
        public override string JsonMapping => @"{
            'container': {
                'local_user_id': 'Share.MappingId',
                'guid': 'UserConfig.GUID'
            },
            'configuration_nonce': 'UserConfig.Nonce',
            'encrypted_blob': 'UserConfig.Blob',
            'encrypted_blob_signature': 'UserConfig.EncryptedSignature',
            'receiver_keychain_guid': 'Share.ReceiverKeychainGUID'
            }";
    }
}
