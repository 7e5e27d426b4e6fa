/*
 * Holds the extended master password in memory and uses it to turn the loaded UserKeyChain into an
 * UnlockedKeyChain with a decrypted private key. Callers set a password, either raw (extended here
 * with the key chain's or user's salt) or already extended. Validation or TryDecryptPrivateKey
 * then decrypts the private key and stores the unlocked chain in the shared IKeyChainManager. A
 * successful unlock usually clears the password and publishes MasterPasswordEntered. The password
 * is also dropped when the access token is deleted or the key chain is cleared, and the key chain
 * is cleared when the current user becomes null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.Data.Tray.Contracts.Cryptography;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Interfaces;
using Melranex.SecureData;

namespace Melranex.Authentication.Services.KeyChain
{
    public class KeyChainLockService : IKeyChainLockService,
        INotificationHandler<AccessTokenDeletedMessage>,
        INotificationHandler<KeyChainClearedMessage>
    {
        private readonly IIdentityCryptographyService _identityCryptographyService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IKeyChainManager _keyChainManager;
        private readonly ICurrentUser _currentUser;
        private readonly IMediator _mediator;
        private readonly IMelranexLogger _logger;

        /// <summary>
        /// Null means no password is set, and IsPasswordSet reads only this field. ClearPassword
        /// disposes the value and resets it to null.
        /// </summary>
        private SecureValue? _argonExtendedPassword;

        public KeyChainLockService(
            IIdentityCryptographyService identityCryptographyService,
            IUserSettingsManager userSettingsManager,
            IKeyChainManager keyChainManager,
            ICurrentUser currentUser,
            IMediator mediator,
            IMelranexLogger logger)
        {
            _identityCryptographyService = identityCryptographyService;
            _userSettingsManager = userSettingsManager;
            _keyChainManager = keyChainManager;
            _currentUser = currentUser;
            _mediator = mediator;
            _logger = logger;
            // Subscribing here means that a current user changing to null clears the key chain,
            // together with its secret.
            _currentUser.UserUpdated += OnUserUpdated;
        }

        #region Keychain / Password Load / Unload

        public Boolean IsPasswordSet() => _argonExtendedPassword != null;

        /// <summary>
        /// A locked chain with no pending password needs one. An unlocked chain whose secret is
        /// set, or a password that is already stored, does not.
        /// </summary>
        public Boolean NeedsPassword()
        {
            // Don't need a password if the key chain is decrypted already
            return !_keyChainManager.IsKeyChainSecretSet() && !IsPasswordSet();
        }
        
        private void OnUserUpdated(object sender, EventArgs e)
        {
            if (_currentUser.User == null)
            {
                _keyChainManager.ClearKeyChain();
            }
        }

        /// <summary>
        /// Replaces any stored password without checking it against the key chain, and returns true
        /// for every non-null input.
        /// </summary>
        public Boolean SetPassword(SecureValue? password)
        {
            if (password == null)
            {
                return false;
            }

            var extendedPassword = ExtendPassword(password);
            return SetExtendedPassword(extendedPassword);
        }

        /// <summary>
        /// Extends and validates the password, then clears it whether or not it matched.
        /// </summary>
        public Boolean SetPasswordAndValidate(SecureValue? password)
        {
            if (password == null)
            {
                return false;
            }

            var extendedPassword = ExtendPassword(password);
            return SetExtendedPasswordAndValidate(extendedPassword, true);
        }

        /// <summary>
        /// If no key chain is loaded, ValidatePassword returns false before its clear step, so the
        /// new password stays stored even when clearAfterValidation is true.
        /// </summary>
        public Boolean SetExtendedPasswordAndValidate(SecureValue? extendedPassword, Boolean clearAfterValidation)
        {
            if (extendedPassword == null)
            {
                return false;
            }

            if (!SetExtendedPassword(extendedPassword))
            {
                return false;
            }

            return ValidatePassword(clearAfterValidation);
        }

        public SecureValue ExtendPassword(SecureValue password)
        {
            // The salt comes from the loaded key chain when there is one, otherwise from the
            // current user. With neither available, a null salt is passed on.
            var salt = _keyChainManager.KeyChain?.Salt ?? _currentUser.User?.Salt;
            return _identityCryptographyService.ExtendPassword(password, salt);
        }

        /// <summary>
        /// Replacing an existing password also wipes the chain's decrypted secret, so a changed
        /// password forces a fresh unlock.
        /// </summary>
        private Boolean SetExtendedPassword(SecureValue extendedPassword)
        {
            if (IsPasswordSet())
            {
                ClearPassword();
                _keyChainManager.ClearKeyChainSecret();
            }

            _argonExtendedPassword = extendedPassword;

            return true;
        }

        /// <summary>
        /// Success publishes MasterPasswordEntered. A failed decrypt has already cleared the
        /// password inside TryDecryptPrivateKey, so clear only matters after a success.
        /// </summary>
        private Boolean ValidatePassword(Boolean clear = true)
        {
            if (!_keyChainManager.IsKeyChainSet() || !IsPasswordSet())
            {
                return false;
            }

            var result = TryDecryptPrivateKey();
            if (result)
            {
                InvokeMasterPasswordEntered();
            }

            if (clear)
            {
                ClearPassword();
            }
            return result;
        }

        /// <summary>
        /// Loads a chain only when none is loaded and records it as active. If a password was
        /// entered before the chain arrived, it tries to decrypt right away and then drops the
        /// password. It returns true even when that decryption fails, because the failure is only
        /// logged.
        /// </summary>
        public Boolean SetKeyChainAndUnlock(UserKeyChain keys)
        {
            Guard.NotNull(keys, nameof(keys));

            if (_keyChainManager.IsKeyChainSet())
            {
                _logger.Warning("Trying to set keychain when it is already set. Bailing out.");
                return false;
            }

            // assume that if we don't have a password, then we don't have the key chain decrypted yet.
            _keyChainManager.SetKeyChain(keys);
            _userSettingsManager.SetActiveKeyChainId(_keyChainManager.KeyChain.Guid);

            if (!IsPasswordSet())
            {
                return true;
            }

            TryDecryptPrivateKey();
            ClearPassword();

            return true;
        }

        /// <summary>
        /// Unlocks by wrapping the loaded chain with a secret that is already decrypted. No
        /// password is involved and the secret is not checked.
        /// </summary>
        public Boolean SetSecretAndUnlock(SecureValue userSecret)
        {
            Guard.NotNull(userSecret, nameof(userSecret));

            if (!_keyChainManager.IsKeyChainSet())
            {
                return false;
            }
            
            _keyChainManager.SetKeyChain(new UnlockedKeyChain(_keyChainManager.KeyChain, userSecret));

            InvokeMasterPasswordEntered();
            return true;
        }

        /// <summary>
        /// Any exception from decryption, such as one from a wrong password, is logged, clears the
        /// password and returns false. The locked chain stays in the manager.
        /// </summary>
        public Boolean TryDecryptPrivateKey()
        {
            if (!_keyChainManager.IsKeyChainSet())
            {
                return false;
            }

            try
            {
                _keyChainManager.SetKeyChain(UnlockKeyChain(_keyChainManager.KeyChain));
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Error decrypting the private key", e);
                ClearPassword();
                return false;
            }
        }

        /// <summary>
        /// Success in decrypting the recovery-key copy of the private key means the recovery key
        /// matches. The decrypted key is disposed at once because only the outcome is used, and a
        /// null key throws through Guard.
        /// </summary>
        public Boolean IsRecoveryKeyValid(SecureValue? recoveryKey)
        {
            Guard.NotNull(recoveryKey, nameof(recoveryKey));

            if (!_keyChainManager.IsKeyChainSet())
            {
                return false;
            }

            SecureValue? decryptedRecoveryKey = null;

            try
            {
                decryptedRecoveryKey = _identityCryptographyService.DecryptKeyWithPassword(
                        _keyChainManager.KeyChain.EncryptedRecoveryKey,
                        recoveryKey,
                        _keyChainManager.KeyChain.Salt);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Error decrypting the recovery key", e);
                return false;
            }
            finally
            {
                decryptedRecoveryKey?.Dispose();
            }
        }

        /// <summary>
        /// Uses the stored extended password, so one must be set first. Any exception from
        /// DecryptKey propagates to the caller.
        /// </summary>
        public UnlockedKeyChain UnlockKeyChain(UserKeyChain keyChain)
        {
            Guard.NotNull(keyChain, nameof(keyChain));

            var privateKey = _identityCryptographyService.DecryptKey(keyChain.EncryptedPrivateKey, _argonExtendedPassword);
            return new UnlockedKeyChain(keyChain, privateKey);
        }

        /// <summary>
        /// Checks a password against the given chain without touching the stored password or the
        /// manager, and the user argument is only null-checked. It returns true when decryption
        /// yields a non-empty key, and decryption errors propagate.
        /// </summary>
        public Boolean ValidateMasterPassword(SecureValue password, IUser user, UserKeyChain keychain)
        {
            Guard.NotNull(password, nameof(password));
            Guard.NotNull(user, nameof(user));
            Guard.NotNull(keychain, nameof(keychain));

            var extendedPassword = _identityCryptographyService.ExtendPassword(password, keychain.Salt);
            using var decryptedPrivateKey = _identityCryptographyService.DecryptKey(keychain.EncryptedPrivateKey, extendedPassword);
            
            using var decryptedPrivateKeyByteArray = decryptedPrivateKey.GetSecureByteArray();
            return decryptedPrivateKeyByteArray != null && decryptedPrivateKeyByteArray.Buffer.Length != 0;
        }

        /// <summary>
        /// Returns the stored instance itself, which ClearPassword later disposes.
        /// </summary>
        public SecureValue? GetExtendedPassword() => _argonExtendedPassword;

        /// <summary>
        /// Calling this when no password is stored does nothing, so repeated calls are harmless.
        /// </summary>
        public void ClearPassword()
        {
            if (_argonExtendedPassword == null) { return; }
            _argonExtendedPassword?.Dispose();
            _argonExtendedPassword = null;
        }

        #endregion

        #region Centralized unlocked keychain handling

        public UnlockedKeyChain? GetUnlockedKeyChain()
        {
            if (!_keyChainManager.IsKeyChainSet())
            {
                return null;
            }

            // An already unlocked chain is returned as is. Otherwise a new UnlockedKeyChain is
            // decrypted with the stored password, but it is not stored in the manager.
            return _keyChainManager.KeyChain as UnlockedKeyChain ?? UnlockKeyChain(_keyChainManager.KeyChain);
        }

        public void SetUnlockedKeyChain(UnlockedKeyChain? unlockedKeyChain)
        {
            Guard.NotNull(unlockedKeyChain, nameof(unlockedKeyChain));

            // Guard rejects null before the chain replaces the current one, and activation
            // follows.
            _keyChainManager.SetKeyChain(unlockedKeyChain);
            ActivateCurrentKeyChain();
        }

        /// <summary>
        /// Does nothing while the chain is locked. Once the chain is unlocked, the password is no
        /// longer needed and is cleared.
        /// </summary>
        public void ActivateCurrentKeyChain()
        {
            if (!_keyChainManager.IsKeyChainSecretSet())
            {
                return;
            }

            _userSettingsManager.SetActiveKeyChainId(_keyChainManager.KeyChain.Guid);
            ClearPassword();
            InvokeMasterPasswordEntered();
        }

        #endregion

        /// <summary>
        /// The task returned by Publish is not awaited here.
        /// </summary>
        private void InvokeMasterPasswordEntered() => _mediator.Publish(new MasterPasswordEntered());

        /// <summary>
        /// Deleting the access token ends the unlock session, so the stored password is dropped.
        /// </summary>
        public Task Handle(AccessTokenDeletedMessage notification, CancellationToken cancellationToken)
        {
            ClearPassword();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clearing the key chain also makes the stored password useless, so it is dropped.
        /// </summary>
        public Task Handle(KeyChainClearedMessage notification, CancellationToken cancellationToken)
        {
            ClearPassword();
            return Task.CompletedTask;
        }
    }
}
