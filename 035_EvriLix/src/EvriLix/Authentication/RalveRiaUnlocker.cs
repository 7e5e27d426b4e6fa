/*
 * Unlocks a RalveRia session for the current user with a device secret, registering the device
 * when no secret is stored. Unlock first makes sure the cache directory exists. It then reads the
 * secret through IDeviceSecretStorage, or obtains a new one by registration and saves it.
 * UnlockImpl derives a device id from the secret, binds that id to the access token and unlocks,
 * recording the returned journal ids. On DeviceRegistrationNeededException or
 * ConstraintViolationException, the device is unbound and registered afresh, and one more unlock
 * is attempted.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using DeviceIdentifier = EvriLix.Shared.Contracts.V4.DeviceIdentifier;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Authentication;

internal class RalveRiaUnlocker : IRalveRiaUnlocker
{
    private readonly IRalveRiaSessionManager _ralveRiaSessionManager;
    private readonly IDeviceSecretStorage _deviceSecretStorage;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICurrentUserManager _currentUserManager;
    private readonly IRalveRiaJournalInfo _ralveRiaJournalInfo;
    private readonly ITokenRenewService _tokenRenewService;
    private readonly ILogger<RalveRiaUnlocker> _logger;
    private readonly IExceptionHandler<RalveRiaUnlocker> _exceptionHandler;

    public RalveRiaUnlocker(
        IRalveRiaSessionManager ralveRiaSessionManager,
        IDeviceSecretStorage deviceSecretStorage,
        IFileOperationWrapper fileOperationWrapper,
        ICurrentUserManager currentUserManager,
        IRalveRiaJournalInfo ralveRiaJournalInfo,
        ITokenRenewService tokenRenewService,
        ILogger<RalveRiaUnlocker> logger,
        IExceptionHandler<RalveRiaUnlocker> exceptionHandler)
    {
        _ralveRiaSessionManager = ralveRiaSessionManager;
        _deviceSecretStorage = deviceSecretStorage;
        _fileOperationWrapper = fileOperationWrapper;
        _currentUserManager = currentUserManager;
        _ralveRiaJournalInfo = ralveRiaJournalInfo;
        _tokenRenewService = tokenRenewService;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    public async Task Unlock(UserKeyPair unlockedKeyPair, CancellationToken cancellationToken = default)
    {
        try
        {
            // This is declared outside the inner try so the finally can dispose whichever secret
            // was loaded or registered; a null value is skipped there.
            SecureValue? deviceSecret = null;

            try
            {
                EnsureRalveRiaDirectoryCreated();

                // A false result means there is no stored entry for the current user; registration
                // then creates the secret and saves it for later unlocks.
                if (!_deviceSecretStorage.TryGetSecret(unlockedKeyPair, out deviceSecret))
                {
                    deviceSecret = await RegisterDevice(unlockedKeyPair, cancellationToken);
                }

                await UnlockImpl(deviceSecret, cancellationToken);
            }
            finally
            {
                // This finally runs before any outer catch, so a stored secret that led to a
                // registration error is disposed before re-registration begins.
                deviceSecret?.Dispose();
            }
        }
        catch (DeviceRegistrationNeededException ex)
        {
            // An exception thrown from ReRegisterAndUnlock inside this catch leaves Unlock
            // directly. The later catch clauses of the same try never see it, so a second failure
            // is neither reported here nor retried.
            _logger.LogWarning(ex, "RalveRia requires a new device registration. Retrying with forced registration.");
            await ReRegisterAndUnlock(unlockedKeyPair, cancellationToken);
        }
        catch (ConstraintViolationException ex)
        {
            _logger.LogWarning(ex, "Key of invalid size found in key storage, generating new key and setting it in storage.");
            await ReRegisterAndUnlock(unlockedKeyPair, cancellationToken);
        }
        catch (RalveRiaOperationCanceledException e)
        {
            // This clause is checked before the RalveRiaException clause, so a canceled unlock is
            // logged at information level and rethrown without being reported as an error.
            _logger.LogInformation(e, "Unlock has been canceled");
            throw;
        }
        catch (RalveRiaException e)
        {
            _exceptionHandler.HandleAsError(e, "Unexpected RalveRia error occured when unlocking RalveRia instance.");
            throw;
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Unexpected error occured when unlocking RalveRia instance.");
            throw;
        }
    }

    private async Task ReRegisterAndUnlock(UserKeyPair unlockedKeyPair, CancellationToken cancellationToken)
    {
        // The device binding is dropped before registering again; if that fails, no new
        // registration is made and the unlock stops.
        if (!await _tokenRenewService.TryUnbindDevice(cancellationToken))
        {
            throw new DeviceBindingFailedException(
                "Failed to drop the device binding from the access token; aborting re-registration.");
        }

        // Registration saves the new secret under the same per-user entry key that TryGetSecret
        // reads.
        var deviceSecret = await RegisterDevice(unlockedKeyPair, cancellationToken);

        try
        {
            await UnlockImpl(deviceSecret, cancellationToken);
        }
        finally
        {
            deviceSecret?.Dispose();
        }
    }

    private async Task UnlockImpl(SecureValue deviceSecret, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Unlocking RalveRia instance.");

        var deviceId = _ralveRiaSessionManager.DeriveDeviceId(deviceSecret, cancellationToken);

        // Binding comes before unlocking: if it fails, UnlockWithDeviceSecret is never called and
        // the journal info stays unchanged.
        if (!await _tokenRenewService.TryBindDevice(new DeviceIdentifier(deviceId), cancellationToken))
        {
            throw new DeviceBindingFailedException(
                "Failed to bind the device id to the access token; aborting unlock to avoid a deviceless session.");
        }

        // The settings use the current user's Uuid and the same cache path that
        // EnsureRalveRiaDirectoryCreated and RegisterDevice use.
        var unlockSettings = new UnlockSettings
        {
            IdentityId = _currentUserManager.User.Uuid,
            CachePath = AppConstants.RALVERIA_CACHE_PATH
        };

        var result = await _ralveRiaSessionManager.UnlockWithDeviceSecret(deviceSecret, unlockSettings, cancellationToken);

        _ralveRiaJournalInfo.RootJournalId = result.UserRootJournalId;
        _ralveRiaJournalInfo.SharedRootJournalId = result.SharedRootJournalId;
        // IsUnlocked is set last, after both journal ids from this unlock are stored.
        _ralveRiaJournalInfo.IsUnlocked = true;

        _logger.LogInformation("RalveRia instance successfully unlocked.");
    }

    private async Task<SecureValue?> RegisterDevice(UserKeyPair unlockedKeyPair, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Registering device with RalveRia.");

        var settings = new DeviceRegistrationSettings
        {
            IdentityId = _currentUserManager.User.Uuid,
            CachePath = AppConstants.RALVERIA_CACHE_PATH
        };

        // Registration is given the key pair's secret; the storage then seals the returned device
        // secret with the same key pair.
        var deviceSecret = await _ralveRiaSessionManager.RegisterDevice(
            unlockedKeyPair.Secret,
            settings,
            cancellationToken);

        _deviceSecretStorage.SaveSecret(unlockedKeyPair, deviceSecret);

        return deviceSecret;
    }

    private void EnsureRalveRiaDirectoryCreated()
    {
        // The directory is created only when it is missing, so repeated unlocks leave an existing
        // one as it is.
        if (!_fileOperationWrapper.DirectoryExists(AppConstants.RALVERIA_CACHE_PATH))
        {
            _fileOperationWrapper.CreateDirectory(AppConstants.RALVERIA_CACHE_PATH);
        }
    }
}
