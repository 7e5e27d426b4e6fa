/*
 * Keeps the one current key chain, either locked as a UserKeyChain or unlocked as an
 * UnlockedKeyChain holding the decrypted secret, and lets other services replace, update or clear
 * it. The lock and create services decide when a locked chain is swapped for an unlocked one,
 * while this class only stores the chain and wipes the secret on clear. The chain is also cleared
 * when the access token is deleted.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Interfaces;
using MediatR;

namespace Melranex.Authentication.Services.KeyChain
{
    public class KeyChainManager : IKeyChainManager,
        INotificationHandler<AccessTokenDeletedMessage>
    {
        public Task Handle(AccessTokenDeletedMessage notification, CancellationToken cancellationToken)
        {
            ClearKeyChain();
            return Task.CompletedTask;
        }

        #region Keychain load / unload / set

        /// <summary>
        /// Null means no key chain is loaded, and it changes only through SetKeyChain and
        /// ClearKeyChain.
        /// </summary>
        public UserKeyChain KeyChain { get; private set; }

        public Boolean IsKeyChainSet() => KeyChain != null;

        /// <summary>
        /// True only for an UnlockedKeyChain whose secret is still set. A locked chain or no chain
        /// gives false.
        /// </summary>
        public Boolean IsKeyChainSecretSet()
        {
            if (IsKeyChainSet())
            {
                if (KeyChain is UnlockedKeyChain unlockedChain)
                {
                    return unlockedChain.IsSecretSet();
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the current chain without clearing the old chain's secret.
        /// </summary>
        public void SetKeyChain(UserKeyChain keyChain)
        {
            KeyChain = keyChain;
        }

        /// <summary>
        /// A key chain must already be set, as it must for the two update methods below.
        /// </summary>
        public void SetSalt(Byte[] salt) => KeyChain.Salt = salt;

        /// <summary>
        /// Whatever the parameter is called, its value becomes the encrypted private key, and
        /// UpdatedAt is stamped in UTC.
        /// </summary>
        public void UpdateKeyChainPrivateKey(EncryptedData recoveryKey)
        {
            KeyChain.EncryptedPrivateKey = recoveryKey;
            KeyChain.UpdatedAt = DateTime.UtcNow;
        }

        public void UpdateKeyChainRecoveryKey(EncryptedData recoveryKey)
        {
            KeyChain.EncryptedRecoveryKey = recoveryKey;
            KeyChain.UpdatedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Clear both the secret and the object history/state 
        /// </summary>
        public void ClearKeyChain()
        {
            ClearKeyChainSecret();
            KeyChain = null;
        }

        /// <summary>
        /// Wipes an unlocked chain's secret but keeps the chain loaded. A locked chain or no chain
        /// is left as is.
        /// </summary>
        public void ClearKeyChainSecret()
        {
            if (KeyChain is not UnlockedKeyChain uc)
            {
                return;
            }
            uc.Clear();
        }

        #endregion
    }
}
