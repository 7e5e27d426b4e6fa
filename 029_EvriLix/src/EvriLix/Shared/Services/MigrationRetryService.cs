using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using Melranex.SecureData;

namespace EvriLix.Shared.Services;

/// <summary>
/// Silent retry for the local V3 → V4 migration when ralveria reports
/// <see cref="MigrationState.RetryNeeded"/>. The mode resolver decides to stay in normal V4
/// mode when ralveria declares RetryNeeded, so this service closes that gap:
/// <list type="number">
///   <item>
///     Probes <c>IRalveRiaMigrationManager.GetMigrationState</c> and bails silently unless the
///     state is <see cref="MigrationState.RetryNeeded"/>.
///   </item>
///   <item>
///     Calls <c>IRalveRiaMigrationManager.Run</c> with the user's secret key and awaits the
///     resulting operation.
///   </item>
/// </list>
/// </summary>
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
    ILogger<MigrationRetryService> logger)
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
    // Shares the appsettings switch with the mode resolver, so disabling migration also disables
    // this retry.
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
          CachePath = AppConstants.RALVERIA_CACHE_PATH,
        },
        cancellationToken);

      // Nothing to retry for VersionTooLowAfterMigration; the mode resolver keeps us on V4,
      // this branch just makes the service's intent explicit in the logs.
      if (state == MigrationState.VersionTooLowAfterMigration)
      {
        _logger.LogInformation("ralveria reports VersionTooLowAfterMigration; this app binary is older than the required migration version. Skipping silent retry, continuing in V4");
        return;
      }

      // Every state other than RetryNeeded exits here without touching the key material.
      if (state != MigrationState.RetryNeeded)
      {
        _logger.LogDebug("Silent migration retry not needed (state={State})", state);
        return;
      }

      _logger.LogInformation("Silent migration retry: ralveria reports RetryNeeded, running Migration.Run");

      // The secret is held only inside this scope; disposing the secure array clears it once Run
      // has finished.
      using var secret = _keyPairManager.KeyPair.Secret.GetSecureByteArray(true);
      var operation = _migrationManager.Run(secret.Buffer, cancellationToken);
      // Run only builds the operation; the migration work happens when Operation is invoked and
      // awaited here.
      await operation.Operation.Invoke();

      _logger.LogInformation("Silent migration retry completed");
    }
    catch (Exception e)
    {
      // Errors, cancellation included, are swallowed so app start continues; the next start probes
      // the state again and retries.
      _exceptionHandler.HandleAsError(e, "Silent migration retry failed; will retry on next app start");
    }
  }
}
