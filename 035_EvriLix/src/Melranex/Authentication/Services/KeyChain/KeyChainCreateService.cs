/*
 * Creates a new user's master password and key chain in two steps. CreateMasterPassword stores the
 * extended password in the lock service and triggers recovery key generation. CreateKeyChain then
 * takes a recovery key and builds an identity key pair, encrypting the private key once with the
 * extended password and once with the recovery key. It publishes the resulting chain through the
 * user key service and, on success, activates it, sends analytics and publishes
 * UserKeyChainCreated. CreateKeyChain fails unless a password has been set first and no key chain
 * is loaded, and failures are reported through the account management events service.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Topics.AccountManagement;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.Data.Contracts.RecoveryKey;
using EvriLix.Data.Tray.Contracts.Cryptography;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Models;
using MediatR;
using Melranex.SecureData;
using EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState;
using EvriLix.Core.Extensions;

namespace Melranex.Authentication.Services.KeyChain
{
    public class KeyChainCreateService : IKeyChainCreateService
    {
        private readonly IIdentityCryptographyService _identityCryptographyService;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly ICurrentUser _currentUser;
        private readonly IUserKeyService _userKeyService;
        private readonly IMediator _mediator;
        private readonly IRecoveryKeyGeneratorGrpcService _recoveryKeyGeneratorGrpcService;
        private readonly IAccountManagementEventsService _accountManagementEventsService;
        private readonly IMooseAppCurrentStateContextSetter _mooseAppCurrentStateContextSetter;

        public KeyChainCreateService(
            IIdentityCryptographyService identityCryptographyService,
            IAccountManagementEventsService accountManagementEventsService,
            IMooseAppCurrentStateContextSetter mooseAppCurrentStateContextSetter,
            IKeyChainManager keyChainManager,
            IKeyChainLockService keyChainLockService,
            ICurrentUser currentUser,
            IUserKeyService userKeyService,
            IMediator mediator,
            IRecoveryKeyGeneratorGrpcService recoveryKeyGeneratorGrpcService)
        {
            _identityCryptographyService = identityCryptographyService;
            _keyChainManager = keyChainManager;
            _keyChainLockService = keyChainLockService;
            _currentUser = currentUser;
            _userKeyService = userKeyService;
            _mediator = mediator;
            _recoveryKeyGeneratorGrpcService = recoveryKeyGeneratorGrpcService;
            _accountManagementEventsService = accountManagementEventsService;
            _mooseAppCurrentStateContextSetter = mooseAppCurrentStateContextSetter;
        }

        /// <summary>
        /// Any earlier password is cleared first, so that a repeated call starts from only the new
        /// value.
        /// </summary>
        public async Task<Boolean> CreateMasterPassword(SecureValue password)
        {
            _accountManagementEventsService.MasterPasswordCreationAttempt();
            
            _keyChainLockService.ClearPassword();

            // With the lock service in this code, SetPassword returns false only for a null
            // password.
            if (!_keyChainLockService.SetPassword(password))
            {
                _accountManagementEventsService.MasterPasswordCreationFailureApp();
                return false;
            }

            // Recovery key generation is requested only once a password is in place.
            await _recoveryKeyGeneratorGrpcService.GenerateRecoveryOnCreation();

            return true;
        }

        public async Task<Boolean> CreateKeyChain(SecureValue recoveryKey)
        {
            // BuildKeyChain refuses a loaded key chain, a missing password or a recovery key of
            // the wrong length.
            if (!BuildKeyChain(recoveryKey, _currentUser.User))
            {
                _accountManagementEventsService.MasterPasswordCreationFailureApp();
                return false;
            }

            // Publishes the new key chain. On failure the key chain is dropped again and the password
            // kept, so a later retry of BuildKeyChain builds it anew.
            var result = await _userKeyService.Create(_keyChainLockService.GetUnlockedKeyChain());

            if (!result.Success)
            {
                // Clearing also wipes the unlocked chain's private key from memory. It is needed
                // because BuildKeyChain rejects any call while a chain is still loaded.
                _keyChainManager.ClearKeyChain();
                _accountManagementEventsService.MasterPasswordCreationFailureApp();
                return false;
            }
            
            // Activation records the chain id as active, clears the stored password and publishes
            // MasterPasswordEntered. It does nothing if the loaded chain has no decrypted secret.
            _keyChainLockService.ActivateCurrentKeyChain();

            SendAnalyticsPostKeyChainCreation();

            // This is published only after the chain is stored remotely, activated and reported to
            // analytics.
            await _mediator.Publish(new UserKeyChainCreated());
            
            return true;
        }

        /// <summary>
        /// Records the success in three places: the account events service, an
        /// IterableAnalyticsTriggers event keyed by the user's email, and the Moose app state flag
        /// for account migration.
        /// </summary>
        private void SendAnalyticsPostKeyChainCreation()
        {
            _accountManagementEventsService.MasterPasswordCreationSuccess();
            
            IterableAnalyticsTriggers.FireIterableEvent(AnalyticsAction.AccountMasterPasswordSetSuccess,
                _currentUser.User.Email);
            
            _mooseAppCurrentStateContextSetter.SetAccountMigrationDoneValue(true);
        }

        /// <summary>
        /// Returns false without side effects when a key chain is already loaded, no password is
        /// set, or the recovery key's Length is not 25. A null recovery key throws through Guard
        /// instead of returning false.
        /// </summary>
        private Boolean BuildKeyChain(SecureValue recoveryKey, IUser user)
        {
            Guard.NotNull(recoveryKey, nameof(recoveryKey));

            // Can't rebuild an existing or incomplete key chain
            if (_keyChainManager.IsKeyChainSet() ||
                !_keyChainLockService.IsPasswordSet() ||
                recoveryKey.Length != 25)
            {
                return false;
            }

            // Ensure that we've created and encrypted all the key stuff
            _keyChainManager.SetKeyChain(MakeNewUserKeyChain(recoveryKey, user));
            return true;
        }

        /// <summary>
        /// The key pair is disposed when the method ends, so the key chain receives copies of both
        /// keys. The private key is encrypted with the extended password and separately with the
        /// recovery key and the user's salt, so either one can decrypt it later. BuildKeyChain has
        /// already ensured the extended password is set.
        /// </summary>
        private UnlockedKeyChain MakeNewUserKeyChain(SecureValue recoveryKey, IUser user)
        {
            using var keyPair = _identityCryptographyService.GenerateIdentityKeyPair();
            var encryptedPrivateKey = _identityCryptographyService.EncryptKey(keyPair.PrivateKey, _keyChainLockService.GetExtendedPassword());
            var encryptedRecoveryKey = _identityCryptographyService.EncryptKeyWithPassword(keyPair.PrivateKey, recoveryKey, user.Salt);
            return new UnlockedKeyChain(
                user.Uuid,
                keyPair.PublicKey.Copy(),
                encryptedPrivateKey,
                encryptedRecoveryKey,
                keyPair.PrivateKey.Copy(),
                "1.2.0",
                user.Salt
            );
        }
    }
}
