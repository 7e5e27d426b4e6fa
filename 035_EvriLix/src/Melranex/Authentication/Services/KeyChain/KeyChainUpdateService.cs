/*
 * Changes what protects the unlocked key chain's private key, in two flows that share a stored
 * recovery key. Recovery key renewal first checks the current password and asks the main app to
 * produce a new key. It then re-encrypts the private key under that new key with the key chain
 * salt and saves the keys. Master password reset first validates and stores a recovery key. It
 * then decrypts the private key with that key, re-encrypts it under the new extended password,
 * saves the keys and publishes UserKeyChainUnlocked. The stored recovery key is disposed after a
 * successful reset, on any unlock, and when the user becomes unauthenticated.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Functional;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;
using EvriLix.Core.Keys;
using EvriLix.Core.Topics.AccountManagement;
using EvriLix.Core.Topics.Auth;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Languages;
using EvriLix.Data.Tray;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Data.Tray.Contracts.Cryptography;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using Result = EvriLix.Core.Functional.Result;
using EvriLix.Data.Tray.Models;
using EvriLix.Data.Contracts.RecoveryKey;
using System;
using Melranex.SecureData;

namespace Melranex.Authentication.Services.KeyChain;

public class KeyChainUpdateService : IKeyChainUpdateService, INotificationHandler<UserUnauthenticatedMessage>, INotificationHandler<UserKeyChainUnlocked>
{
    public KeyChainUpdateService(IKeyChainLockService keyChainLockService,
                                 IUserKeyService userKeyService,
                                 IAccountManagementEventsService accountManagementEventsService,
                                 IKeyChainManager keyChainManager,
                                 IIdentityCryptographyService identityCryptographyService,
                                 IRecoveryKeyGeneratorGrpcService recoveryKeyGeneratorGrpcService,
                                 IAuthEventsService authEventsService,
                                 IMediator mediator,
                                 ILockersLoadService lockersLoadService,
                                 ISessionControlGrpcService sessionControlGrpcService)
    {
        _keyChainLockService = keyChainLockService;
        _userKeyService = userKeyService;
        _accountManagementEventsService = accountManagementEventsService;
        _keyChainManager = keyChainManager;
        _identityCryptographyService = identityCryptographyService;
        _recoveryKeyGeneratorGrpcService = recoveryKeyGeneratorGrpcService;
        _authEventsService = authEventsService;
        _mediator = mediator;
        _lockersLoadService = lockersLoadService;
        _sessionControlGrpcService = sessionControlGrpcService;
    }

    /// <summary>
    /// Clears any earlier password so that validation checks this password alone; the main app is
    /// asked to regenerate the recovery key only when validation succeeds.
    /// </summary>
    public async Task<bool> UnlockKeyChainForNewRecoveryKey(SecureValue password)
    {
        _keyChainLockService.ClearPassword();

        if (_keyChainLockService.SetPasswordAndValidate(password))
        {
            await _recoveryKeyGeneratorGrpcService.GenerateRecoveryOnRecreation();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Second half of renewal: the new recovery key is first written into the key chain on the
    /// manager, then the unlocked key chain is saved, and the success events fire only when the
    /// save succeeds.
    /// </summary>
    public async Task<bool> UpdateKeychainWithNewRecoveryKey(SecureValue recoveryKey)
    {
        if (!RenewKeychainWithNewRecoveryKey(recoveryKey))
        {
            return false;
        }
        
        if ((await _userKeyService.UpdateKeys(_keyChainLockService.GetUnlockedKeyChain())).Success)
        {
            _accountManagementEventsService.ResetRecoveryKeySuccess();
            _sessionControlGrpcService.NotifySuccessfulRecoveryKeyUpdate();
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Re-encrypts the private key for the new password. The stored recovery key and the key chain
    /// salt decrypt it, the current extended password encrypts it again, and the result replaces
    /// the key chain's private key. A key chain and a password must both be set, and the recovery
    /// key length must be exactly 25; a length of 24, for example, returns false before any
    /// decryption.
    /// </summary>
    private bool UpdateKeychainWithNewPassword(SecureValue recoveryKey)
    {
        Guard.NotNull(recoveryKey, nameof(recoveryKey));
        if (!_keyChainManager.IsKeyChainSet() || !_keyChainLockService.IsPasswordSet() || recoveryKey.Length != 25)
        {
            return false;
        }

        EncryptedData encryptedPrivate;
        // The decrypted private key is disposed as soon as it has been re-encrypted.
        using (var privateKey = _identityCryptographyService.DecryptKeyWithPassword(
                   _keyChainManager.KeyChain.EncryptedRecoveryKey, recoveryKey, _keyChainManager.KeyChain.Salt))
        {
            encryptedPrivate = _identityCryptographyService.EncryptKey(privateKey, _keyChainLockService.GetExtendedPassword());
        }

        _keyChainManager.UpdateKeyChainPrivateKey(encryptedPrivate);

        // The result tells whether the updated key chain decrypts with the new password; the
        // current key chain is activated either way.
        var result = _keyChainLockService.TryDecryptPrivateKey();
        _keyChainLockService.ActivateCurrentKeyChain();

        return result;
    }

    /// <summary>
    /// Encrypts the currently unlocked private key under the new recovery key, reusing the key
    /// chain salt, and stores the result only on the manager; saving is left to the caller.
    /// </summary>
    private bool RenewKeychainWithNewRecoveryKey(SecureValue newRecoveryKey)
    {
        Guard.NotNull(newRecoveryKey, nameof(newRecoveryKey));

        if (!_keyChainManager.IsKeyChainSet() || newRecoveryKey.Length != 25)
        {
            return false;
        }

        EncryptedData newEncryptedRecoveryKey;
        using (var currentPrivateKey = _keyChainLockService.GetUnlockedKeyChain().GetSecret())
        {
            newEncryptedRecoveryKey = _identityCryptographyService.EncryptKeyWithPassword(
                key: currentPrivateKey,
                password: newRecoveryKey,
                salt: _keyChainManager.KeyChain.Salt);
        }

        _keyChainManager.UpdateKeyChainRecoveryKey(newEncryptedRecoveryKey);
        return true;

    }

    /// <summary>
    /// The order matters: the new password must be set before UpdateMasterPassword, which uses its
    /// extended form to re-encrypt the private key, and each failing step fires the failure event
    /// and returns its own result.
    /// </summary>
    public async Task<Result> ResetMasterPassword(SecureValue password)
    {
        _accountManagementEventsService.ResetMasterPasswordAttempt();

        var resultFromSetNewPassword = SetNewPassword(password);
        if (!resultFromSetNewPassword.Success)
        {
            _accountManagementEventsService.ResetMasterPassowrdFailureApp();
            return resultFromSetNewPassword;
        }

        var resultFromUpdateMasterPassword = await UpdateMasterPassword();
        if (!resultFromUpdateMasterPassword.Success)
        {
            _accountManagementEventsService.ResetMasterPassowrdFailureApp();
            return resultFromUpdateMasterPassword;
        }

        _accountManagementEventsService.ResetMasterPasswordSuccess();

        // The recovery key is disposed before the notification is published, so the
        // UserKeyChainUnlocked handler below finds it null and returns at once.
        ClearPrivateKey();

        await _mediator.Publish(new UserKeyChainUnlocked());
        await _lockersLoadService.LoadLockers();

        return Result.Ok();
    }

    private Result SetNewPassword(SecureValue password)
    {
        _keyChainLockService.ClearPassword();
        return _keyChainLockService.SetPassword(password) ? Result.Ok() : Result.Fail("");
    }

    /// <summary>
    /// Relies on the recovery key stored by RecoverMasterPassword; without that earlier call the
    /// key is null when it reaches the Guard.NotNull check.
    /// </summary>
    private async Task<Result> UpdateMasterPassword()
    {
        if (!UpdateKeychainWithNewPassword(_recoveryKey))
        {
            return Result.Fail("");
        }

        var keyChain = _keyChainLockService.GetUnlockedKeyChain();
        var keysUpdateResult = await _userKeyService.UpdateKeys(keyChain);

        if (!keysUpdateResult.Success)
        {
            return Result.Fail("");
        }

        return Result.Ok();
    }

    /// <summary>
    /// Validates a recovery key for a later ResetMasterPassword and keeps it on success, after
    /// which this instance owns it and ClearPrivateKey disposes it. A key of length 24 fails with
    /// the length message formatted with 25.
    /// </summary>
    public Result RecoverMasterPassword(SecureValue recoveryKey)
    {
        if (recoveryKey.Length != 25)
        {
            return Result.Fail(string.Format(Strings.RecoveryKeyLengthMessage, 25));
        }

        if (!_keyChainLockService.IsRecoveryKeyValid(recoveryKey))
        {
            return Result.Fail(Strings.InvalidRecoveryKey);
        }

        _authEventsService.EnterRecoveryKeySuccess();
        _recoveryKey = recoveryKey;
        
        return Result.Ok();
    }

    /// <summary>
    /// Disposes and forgets the stored recovery key; a repeat call, or a call made before any key
    /// was stored, does nothing.
    /// </summary>
    private void ClearPrivateKey()
    {
        if (_recoveryKey == null)
        {
            return;
        }
        
        _recoveryKey.Dispose();
        _recoveryKey = null;
    }

    /// <summary>
    /// Drops a pending recovery key when the user becomes unauthenticated, so a reset cannot carry
    /// over into a later session.
    /// </summary>
    public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
    {
        ClearPrivateKey();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Any successful unlock also drops the pending recovery key, which ends a reset that was never
    /// finished.
    /// </summary>
    public Task Handle(UserKeyChainUnlocked notification, CancellationToken cancellationToken)
    {
        ClearPrivateKey();
        return Task.CompletedTask;
    }

    #region Private fields
    private readonly IKeyChainLockService _keyChainLockService;
    private readonly IUserKeyService _userKeyService;
    private readonly IAccountManagementEventsService _accountManagementEventsService;
    private readonly IKeyChainManager _keyChainManager;
    private readonly IIdentityCryptographyService _identityCryptographyService;
    private readonly IRecoveryKeyGeneratorGrpcService _recoveryKeyGeneratorGrpcService;
    private readonly IAuthEventsService _authEventsService;
    private readonly IMediator _mediator;
    private readonly ILockersLoadService _lockersLoadService;
    private readonly ISessionControlGrpcService _sessionControlGrpcService;
    /// <summary>
    /// Recovery key kept between RecoverMasterPassword and ResetMasterPassword; it is null when no
    /// reset is pending.
    /// </summary>
    private SecureValue _recoveryKey;
    #endregion
}
