/*
 * Runs a one-off silent migration retry: when app settings allow migration, it asks the migration
 * manager for the current user's migration state and, only if that state is RetryNeeded, runs the
 * migration with the user's key-pair secret. Every other state returns without work, and any
 * failure inside the state check or the run is handed to the exception handler rather than thrown.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared;

internal class MigrationRetryService : IMigrationRetryService
{
    private readonly IRalveRiaMigrationManager _migrationManager;
    private readonly ICurrentUserManager _currentUserManager;
    private readonly IUserKeyPairManager _keyPairManager;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IExceptionHandler<MigrationRetryService> _exceptionHandler;
    private readonly ILogger<MigrationRetryService> _logger;

    public MigrationRetryService(
        IRalveRiaMigrationManager migrationManager,
        ICurrentUserManager currentUserManager,
        IUserKeyPairManager keyPairManager,
        IAppSettingsRepository appSettingsRepository,
        IExceptionHandler<MigrationRetryService> exceptionHandler,
        ILogger<MigrationRetryService> logger
    )
    {
        _migrationManager = migrationManager;
        _currentUserManager = currentUserManager;
        _keyPairManager = keyPairManager;
        _appSettingsRepository = appSettingsRepository;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    public async Task TryRunIfNeeded(CancellationToken cancellationToken)
    {
        // Sits outside the try block, so an exception from this settings read reaches the caller
        // instead of the handler below.
        if (_appSettingsRepository.IsMigrationDisabled())
        {
            _logger.LogInformation("Silent migration retry disabled via appsettings");
            return;
        }

        try
        {
            var state = await _migrationManager.GetMigrationState(
                new UnlockSettings
                {
                    IdentityId = _currentUserManager.User.Uuid,
                    CachePath = AppConstants.RALVERIA_CACHE_PATH
                },
                cancellationToken
            );

            // Both this branch and the next return without running anything; this one exists only
            // so VersionTooLowAfterMigration is logged at information level rather than as a
            // routine debug skip.
            if (state == MigrationState.VersionTooLowAfterMigration)
            {
                _logger.LogInformation(
                    "ralveria reports VersionTooLowAfterMigration; this app binary is older " +
                    "than the required migration version. Skipping silent retry, continuing in V4"
                );
                return;
            }

            if (state != MigrationState.RetryNeeded)
            {
                _logger.LogDebug(
                    "Silent migration retry not needed (state={State})",
                    state
                );
                return;
            }

            _logger.LogInformation(
                "Silent migration retry: ralveria reports RetryNeeded, running Migration.Run"
            );

            // The secret byte array is disposed when the try block is left, whether Run finishes
            // or throws.
            using var secret =
                _keyPairManager.KeyPair.Secret.GetSecureByteArray(true);

            await _migrationManager.Run(secret.Buffer, cancellationToken).Operation.Invoke();

            _logger.LogInformation("Silent migration retry completed");
        }
        catch (Exception exception)
        {
            // Catching every exception, cancellation included, means TryRunIfNeeded completes
            // normally on failure, so a caller cannot tell a failed retry from a skipped one.
            _exceptionHandler.HandleAsError(
                exception,
                "Silent migration retry failed; will retry on next app start",
                showMessage: true
            );
        }
    }
}
