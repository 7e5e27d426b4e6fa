/*
 * Unlock prepares the cache directory and takes the stored device secret or registers a new one.
 * UnlockImpl then derives a device ID, binds it to the access token and unlocks, recording the
 * returned journal IDs in the shared IRalveRiaJournalInfo. RegisterDevice gets a secret from
 * RalveRia and saves it through the device secret storage, so the next unlock can find it. An
 * unregistered device or a key of invalid size triggers one re-registration and retry. All other
 * failures are logged and rethrown.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using Melranex.SecureData;

namespace EvriLix.Authentication.V4;

/// <summary>
/// Opens the RalveRia session for the signed-in user, registering the device first when no stored
/// secret exists.
/// </summary>
internal class RalveRiaUnlocker : IRalveRiaUnlocker
{
    private readonly IRalveRiaSessionManager _ralveRiaSessionManager;
    private readonly IDeviceSecretStorage _deviceSecretStorage;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICurrentUserManager _currentUserManager;
    private readonly IRalveRiaJournalInfo _ralveRiaJournalInfo;
    private readonly ILogger<RalveRiaUnlocker> _logger;
    private readonly IExceptionHandler<RalveRiaUnlocker> _exceptionHandler;
    private readonly ITokenRenewService _tokenRenewService;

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
            // Declared outside the inner try so the finally can dispose whichever secret was read
            // or registered, even when UnlockImpl throws.
            SecureValue? deviceSecret = null;
            try
            {
                // The cache directory must exist before registration or unlock, since both pass
                // this path to RalveRia.
                EnsureRalveRiaDirectoryCreated();

                if (!_deviceSecretStorage.TryGetSecret(unlockedKeyPair, out deviceSecret))
                {
                    deviceSecret = await RegisterDevice(unlockedKeyPair, cancellationToken);
                }

                // A stored secret that RalveRia rejects lands in the recovery branches below rather
                // than failing the whole unlock.
                await UnlockImpl(deviceSecret, cancellationToken);
            }
            finally
            {
                // This finally runs before any outer catch, so recovery never reuses the disposed
                // secret and always registers a fresh one.
                deviceSecret?.Dispose();
            }
        }
        catch (DeviceNotRegisteredException ex)
        {
            _logger.LogWarning(ex, $"Device is not registered, RalveRia requires forced registration. Retrying with forced registration.");
            // Exceptions thrown inside a catch block are not handled by the sibling catch clauses.
            // A failure in this retry therefore propagates without being logged here.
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
        catch (ConstraintViolationException ex)
        {
            // Reached whenever the directory setup, TryGetSecret, registration or UnlockImpl
            // throws this exception. The retry writes a newly registered secret to storage.
            _logger.LogWarning(ex, $"Key of invalid size found in key storage, generating new key and setting it in storage.");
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
        catch (RalveRiaOperationCanceledException ex)
        {
            // Catch clauses are tested in order, so the two clauses below see only exceptions not
            // matched above. A DeviceBindingFailedException from UnlockImpl ends up in one of
            // them.
            _logger.LogInformation(ex, $"Unlock has been canceled");
            throw;
        }
        catch (RalveRiaException ex)
        {
            _exceptionHandler.HandleAsError(ex, "Unexpected RalveRia error occured when unlocking RalveRia instance.");
            throw;
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Unexpected error occured when unlocking RalveRia instance.");
            throw;
        }
    }

    private async Task UnlockImpl(SecureValue deviceSecret, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Unlocking RalveRia instance.");

        Guid deviceId = _ralveRiaSessionManager.DeriveDeviceId(deviceSecret, cancellationToken);
        // Binding comes before UnlockWithDeviceSecret, so a failed bind throws while the journal
        // info is still untouched.
        if (!await _tokenRenewService.TryBindDevice(new DeviceIdentifier(deviceId), cancellationToken))
        {
            throw new DeviceBindingFailedException("Failed to bind the device id to the access token; aborting unlock to avoid a deviceless session.");
        }

        var unlockResult = await _ralveRiaSessionManager.UnlockWithDeviceSecret(deviceSecret, new UnlockSettings()
        {
            IdentityId = _currentUserManager.User.Uuid,
            CachePath = AppConstants.RALVERIA_CACHE_PATH,
        }, cancellationToken);

        // IsUnlocked is set only after both journal IDs have been assigned from the unlock result.
        _ralveRiaJournalInfo.RootJournalId = unlockResult.UserRootJournalId;
        _ralveRiaJournalInfo.SharedRootJournalId = unlockResult.SharedRootJournalId;
        _ralveRiaJournalInfo.IsUnlocked = true;

        _logger.LogInformation("RalveRia instance successfully unlocked.");
    }

    /// <summary>
    /// The caller owns the returned secret and must dispose it; each caller in Unlock does so in a
    /// finally.
    /// </summary>
    private async Task<SecureValue> RegisterDevice(UserKeyPair unlockedKeyPair, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Registering device with RalveRia.");
        SecureValue deviceSecret = await _ralveRiaSessionManager.RegisterDevice(unlockedKeyPair.Secret, new DeviceRegistrationSettings()
        {
            IdentityId = _currentUserManager.User.Uuid,
            CachePath = AppConstants.RALVERIA_CACHE_PATH,
        }, cancellationToken);

        _deviceSecretStorage.SaveSecret(unlockedKeyPair, deviceSecret);

        return deviceSecret;
    }

    private void EnsureRalveRiaDirectoryCreated()
    {
        // Check-then-create: an existing directory is left as it is.
        if (!_fileOperationWrapper.DirectoryExists(AppConstants.RALVERIA_CACHE_PATH))
        {
            _fileOperationWrapper.CreateDirectory(AppConstants.RALVERIA_CACHE_PATH);
        }
    }
}
