/*
 * gRPC endpoint that the main app calls into the tray for key chain state, creation, unlocking,
 * recovery key and master password operations. Each method wraps the incoming bytes in a
 * SecureValue protected with DataProtectionScope.CurrentUser and passes it to the create, update
 * or unlock service. A bool outcome becomes either Ok or a failure with an empty message.
 * Exceptions are logged and returned as failed results rather than thrown across the gRPC
 * boundary.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using Melranex.SecureData;
using EvriLix.Data.Tray.Contracts.Cleanup;
using EvriLix.Data.Tray.Contracts.KeyChain;
using Result = EvriLix.Core.Functional.Result;
using EvriLix.Data.Languages;
using EvriLix.Logging.Interfaces;

namespace Melranex.Authentication.Services.KeyChain;

[Application(Type = GrpcServiceType.MainToTray)]
public class KeychainTrayGrpcService : IKeychainTrayGrpcService
{
    private readonly IKeyChainManager _keyChainManager;
    private readonly IMelranexLogger _logger;
    private readonly IKeyChainCreateService _keyChainCreateService;
    private readonly IKeyChainUpdateService _keyChainUpdateService;
    private readonly IKeyChainUnlockService _keyChainUnlockService;
    private readonly IDataCleanupService _dataCleanupService;

    public KeychainTrayGrpcService(
        IKeyChainManager keyChainManager,
        IMelranexLogger logger,
        IKeyChainCreateService keyChainCreateService,
        IKeyChainUpdateService keyChainUpdateService,
        IKeyChainUnlockService keyChainUnlockService,
        IDataCleanupService dataCleanupService)
    {
        _keyChainManager = keyChainManager;
        _logger = logger;
        _keyChainCreateService = keyChainCreateService;
        _keyChainUpdateService = keyChainUpdateService;
        _keyChainUnlockService = keyChainUnlockService;
        _dataCleanupService = dataCleanupService;
    }

    /// <summary>
    /// Answers synchronously from the key chain manager, wrapped in a completed task.
    /// </summary>
    public Task<bool> IsKeyChainSet()
        => Task.FromResult(_keyChainManager.IsKeyChainSet());

    /// <summary>
    /// Locking is handed to the data cleanup service's on-lock cleanup.
    /// </summary>
    public async Task LockKeyChain()
        => await _dataCleanupService.CleanupOnLock();

    public async Task<Result> CreateKeyChainOnRecoveryKeySaved(byte[] recoveryKey)
    {
        try
        {
            // The using declaration disposes the wrapped key only after the awaited creation has
            // finished.
            using var secureRecoveryKey = SecureValue.CreateAndDisposeSource(
                sourceValue: recoveryKey,
                scope: DataProtectionScope.CurrentUser);
            return await _keyChainCreateService.CreateKeyChain(secureRecoveryKey)
                ? Result.Ok()
                : Result.Fail("");
        }
        catch (Exception ex)
        {
            _logger.Error("Error while trying to create user's keychain.", ex);
            return Result.Fail("");
        }
    }

    /// <summary>
    /// Second step of recovery key renewal, run after UnlockKeyChainForNewRecoveryKey has validated
    /// the password.
    /// </summary>
    public async Task<Result> UpdateKeychainWithNewRecoveryKey(byte[] recoveryKey)
    {
        try
        {
            using var secureRecoveryKey = SecureValue.CreateAndDisposeSource(
                sourceValue: recoveryKey,
                scope: DataProtectionScope.CurrentUser);
            return await _keyChainUpdateService.UpdateKeychainWithNewRecoveryKey(secureRecoveryKey)
                ? Result.Ok()
                : Result.Fail("");
        }
        catch (Exception ex)
        {
            _logger.Error("Error while trying to update user's keychain.", ex);
            return Result.Fail("");
        }
    }

    public Task<Result> ValidateRecoveryKey(byte[] recoveryKey)
    {
        try
        {
            // There is no using here because the update service keeps this value on success as the
            // pending recovery key and disposes it later; disposing it on return would leave the
            // reset holding a disposed key.
            var secureRecoveryKey = SecureValue.CreateAndDisposeSource(
                sourceValue: recoveryKey,
                scope: DataProtectionScope.CurrentUser);
            // The synchronous result is wrapped with AsTask, and an exception returns the
            // recovery-failed message rather than an empty one.
            return _keyChainUpdateService.RecoverMasterPassword(secureRecoveryKey).AsTask();
        }
        catch (Exception ex)
        {
            _logger.Error("Error while trying to update user's keychain.", ex);
            return Result.Fail(Strings.MpRecoveryFailedError).AsTask();
        }
    }

    public async Task<Result> CreateMasterPassword(byte[] password)
    {
        try
        {
            using var securePassword = SecureValue.CreateAndDisposeSource(
                sourceValue: password,
                scope: DataProtectionScope.CurrentUser);
            return await _keyChainCreateService.CreateMasterPassword(securePassword)
                ? Result.Ok()
                : Result.Fail("");
        }
        catch (Exception ex)
        {
            _logger.Error("Error while trying to set master password", ex);
            // Unlike the bool-based failures, the exception itself is passed into the failed
            // result.
            return Result.Fail(ex);
        }
    }

    /// <summary>
    /// Only validates the password and triggers regeneration; the key chain itself changes later,
    /// in UpdateKeychainWithNewRecoveryKey.
    /// </summary>
    public async Task<Result> UnlockKeyChainForNewRecoveryKey(byte[] password)
    {
        try
        {
            using var securePassword = SecureValue.CreateAndDisposeSource(
                sourceValue: password,
                scope: DataProtectionScope.CurrentUser);
            return await _keyChainUpdateService.UnlockKeyChainForNewRecoveryKey(securePassword)
                ? Result.Ok()
                : Result.Fail("");
        }
        catch (Exception ex)
        {
            _logger.Error("Error while trying to unlock key chain for new recovery key", ex);
            return Result.Fail(ex);
        }
    }

    public async Task<Result> UnlockKeyChain(byte[] password)
    {
        try
        {
            using var securePasswordValue = SecureValue.CreateAndDisposeSource(
                sourceValue: password,
                scope: DataProtectionScope.CurrentUser);
            // isMainApp is true because calls on this service come from the main app, and the
            // unlock service's result is returned unchanged.
            return await _keyChainUnlockService.UnlockKeyChainAsync(securePasswordValue, isMainApp: true);
        }
        catch (Exception ex)
        {
            _logger.Error("Error while trying to unlock user's keychain.", ex);
            return Result.Fail(ex);
        }
    }

    public async Task<Result> ResetMasterPassword(byte[] password)
    {
        try
        {
            using var securePasswordValue = SecureValue.CreateAndDisposeSource(
                sourceValue: password,
                scope: DataProtectionScope.CurrentUser);
            // Needs an earlier successful ValidateRecoveryKey, which stored the recovery key that
            // this reset decrypts with.
            return await _keyChainUpdateService.ResetMasterPassword(securePasswordValue);
        }
        catch (Exception ex)
        {
            _logger.Error("Error while trying to reset master password.", ex);
            return Result.Fail(ex);
        }
    }
}
