/*
 * Recovers container keys and container GUID lists that were sealed to a user's account key pair.
 * Key recovery has two layers. A sealed box holding the user's container config is opened with the
 * account key pair. Then the config's nonce and blob are decrypted with the account secret key and
 * the sender public key stored in that config. The result is combined with the locker name and
 * cloud URI known to the tray manager. Secret key bytes live only inside a using block and are
 * disposed when it exits.
 */
using EvriLix.Api.Contracts.Container;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace EvriLix.Infrastructure.Configuration
{
    [AppScope(Scope.Singleton, AppUsing.SafeInstance)]
    public class ConfigDataDecryptor : IConfigDataDecryptor
    {
        private readonly CurrentUser _currentUser;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMelranexLogger _logger;

        public ConfigDataDecryptor(CurrentUser currentUser, ITrayLockerManager trayLockerManager, IMelranexLogger logger)
        {
            _currentUser = currentUser;
            _trayLockerManager = trayLockerManager;
            _logger = logger;
        }

        public Result<ItemContainerKeys> DecryptContainerKey(ContainerGuids guids, UnlockedKeyChain oldKeyChain, ContainerConfigAndShareListItems remoteConfigData)
        {
            try
            {
                // Both decryption layers use the same account secret key, so it is fetched once
                // and disposed after the result is built.
                using (var accountSecretKey = oldKeyChain.GetSecretBytes())
                {
                    var configResult = Decrypt(remoteConfigData.EncryptedUserContainerConfig, oldKeyChain.PublicKey, accountSecretKey.Buffer, new RemoteContainerUserConfigResolver());

                    // The second layer needs the sender public key from the first layer's output,
                    // so the two steps must run in this order.
                    var containerKeyResult = Decrypt(configResult.Value, accountSecretKey.Buffer, configResult.Value.SenderPublicKey);
                    if (!containerKeyResult.Success) return Result.Fail<ItemContainerKeys>(containerKeyResult.Error);

                    // The locker may not be known locally. In that case the name falls back to an
                    // empty string and no cloud URI is set.
                    var locker = _trayLockerManager.FindLocker(guids.Guid);

                    var cloudUri = string.Empty;
                    if (locker?.IsCloudLocker() == true)
                    {
                        cloudUri = _currentUser.User.CloudUri;
                    }

                    // The version data comes from the remote record, not from any local config, so
                    // the item matches what the server holds.
                    return Result.Ok(new ItemContainerKeys(locker?.ContainerNameUnextended() ?? string.Empty, guids.Guid, containerKeyResult.Value, remoteConfigData.ContainerConfigVersion.ToString(), remoteConfigData.CryptoConfigVersions, cloudUri));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to decrypt container key.", ex);
                // The failure carries an empty error message, so the details are only in the log
                // written above.
                return Result.Fail<ItemContainerKeys>("");
            }
        }

        public Result<ContainerGuids[]> DecryptContainerGuids(IList<EncryptedContainerGuids> containerGuids, UnlockedKeyChain oldKeyChain)
        {
            var containerGuidList = new List<ContainerGuids>();

            using (var accountSecretKey = oldKeyChain.GetSecretBytes())
            {
                // Each entry is decrypted on its own. One that fails to open or deserialize is
                // skipped, so the array can be shorter than the input. The result is Ok even when
                // every entry fails, giving an empty array.
                foreach (var containerGuid in containerGuids)
                {
                    try
                    {
                        var guids = MySodium.SealDecrypt(containerGuid.Guids, accountSecretKey.Buffer, oldKeyChain.PublicKey)
                                            .Value.Deserialize<ContainerGuids>(new ContainerGuidsResolver());

                        containerGuidList.Add(guids);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }

            return Result.Ok(containerGuidList.ToArray());
        }

        /// <summary>
        /// First layer: opens a sealed box with the receiver's key pair and deserializes it as a
        /// ContainerUserConfig, using the given resolver for property mapping.
        /// </summary>
        private Result<ContainerUserConfig> Decrypt(byte[] encryptedBlob, byte[] receiverPublicKey, byte[] receiverSecretKey, IContractResolver resolver)
        {
            var decryptedConfig = MySodium.SealDecrypt(encryptedBlob, receiverSecretKey, receiverPublicKey);

            if (decryptedConfig.Success)
            {
                return Result.Ok(decryptedConfig.Value.Deserialize<ContainerUserConfig>(resolver));
            }

            return Result.Fail<ContainerUserConfig>(decryptedConfig.Error);
        }

        /// <summary>
        /// Second layer: decrypts the config's nonce and blob with the receiver secret key and
        /// sender public key.
        /// </summary>
        private Result<ContainerKeys> Decrypt(ContainerUserConfig config, byte[] receiverSecretKey, byte[] senderPublicKey)
        {
            var decryptedContainerKeyResult = MySodium.PublicDecrypt(new EncryptedData(config.Nonce, config.Blob), receiverSecretKey, senderPublicKey);

            if (decryptedContainerKeyResult.Success)
            {
                // The payload is read in the legacy key format and then converted to the current
                // ContainerKeys shape.
                return Result.Ok(decryptedContainerKeyResult.Value.Deserialize<LegacyContainersKeys>(new ContainerKeysResolver()).ToContainerKeys());
            }

            return Result.Fail<ContainerKeys>(decryptedContainerKeyResult.Error);
        }
    }
}
