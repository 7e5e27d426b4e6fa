using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Core.ApplicationSettings;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Services.AppSettings;

namespace EvriLix.Shared.Services;

/// <summary>
/// Resolves the target <see cref="AppRuntimeMode"/> from ralveria migration state
/// and orchestrates app restart when a mode switch is needed.
/// </summary>
public class MigrationModeResolver : IMigrationModeResolver
{
  private readonly IRalveRiaMigrationManager _migrationManager;
  private readonly ICurrentUserManager _currentUserManager;
  private readonly ISyncRootManager _syncRootManager;
  private readonly IAppSettingsRepository _appSettingsRepository;
  private readonly IAppRestarter _appRestarter;
  private readonly ILogger<MigrationModeResolver> _logger;

  public MigrationModeResolver(
    IRalveRiaMigrationManager migrationManager,
    ICurrentUserManager currentUserManager,
    ISyncRootManager syncRootManager,
    IAppSettingsRepository appSettingsRepository,
    IAppRestarter appRestarter,
    ILogger<MigrationModeResolver> logger)
  {
    _migrationManager = migrationManager;
    _currentUserManager = currentUserManager;
    _syncRootManager = syncRootManager;
    _appSettingsRepository = appSettingsRepository;
    _appRestarter = appRestarter;
    _logger = logger;
  }

  public async Task<AppRuntimeMode?> CheckForModeSwitch(CancellationToken cancellationToken)
  {
    // Runs before any ralveria call, so a disabled setting skips the state probe entirely and no
    // mode switch is ever reported.
    if (_appSettingsRepository.IsMigrationDisabled())
    {
      _logger.LogInformation("Migration checks disabled via appsettings");
      return null;
    }

    // Read before the probe so the comparison below uses the mode this process started in, not
    // anything written during this call.
    var currentMode = AppModeReader.GetAppMode();
    var migrationState = await _migrationManager.GetMigrationState(
      new UnlockSettings
      {
        IdentityId = _currentUserManager.User.Uuid,
        CachePath = AppConstants.RALVERIA_CACHE_PATH,
      },
      cancellationToken);
    // Throws ArgumentOutOfRangeException for a state the switch does not list; that escapes to the
    // caller uncaught.
    var targetMode = ResolveTargetMode(migrationState);

    // Special case: ralveria says the remote migration is done (V4 state), but the local V3 sync root
    // directory hasn't been migrated yet. Verify before locking the app in V4 mode.
    if (targetMode == AppRuntimeMode.V4 && NeedsLocalMigration())
    {
      _logger.LogInformation("Remote migration completed but sync root version is outdated, forcing local migration");
      targetMode = AppRuntimeMode.Migration;
    }

    _logger.LogInformation(
      "Migration mode check: current={CurrentMode}, migrationState={MigrationState}, target={TargetMode}",
      currentMode,
      migrationState,
      targetMode);

    // Null means "no change"; callers treat it as "keep running", so a matching mode must never
    // return a value.
    if (currentMode == targetMode)
    {
      return null;
    }

    return targetMode;
  }

  public async Task<bool> ResolveModeAndRestartIfNeeded(CancellationToken cancellationToken)
  {
    var targetMode = await CheckForModeSwitch(cancellationToken);
    if (targetMode is null)
    {
      return false;
    }

    _logger.LogInformation(
      "App mode mismatch: switching from {CurrentMode} to {TargetMode}",
      AppModeReader.GetAppMode(),
      targetMode);

    // The new mode is persisted before the restart request so the restarted process reads the
    // target mode rather than the old one.
    await _appSettingsRepository.SetAppRuntimeMode(targetMode.Value);
    _appRestarter.RequestRestart(Array.Empty<string>());
    return true;
  }

  private bool NeedsLocalMigration()
  {
    try
    {
      var user = _currentUserManager.User;
      // The sync root manager is user-scoped, so it must be bound to the current user before
      // IsRegistered or the version read.
      _syncRootManager.SetUser(user.Id.ToString(), user.Email);
      if (!_syncRootManager.IsRegistered())
      {
        // No sync root; nothing to migrate locally.
        return false;
      }

      // A root whose version is below FirstRootVersionForV4 still holds the V3 layout and must go
      // through Migration mode.
      return _syncRootManager.GetSyncRootVersion() < CoreSettings.FirstRootVersionForV4;
    }
    catch (Exception ex)
    {
      // If we can't tell, err on the side of running the local migration.
      _logger.LogWarning(ex, "Failed to check sync root version, assuming local migration is needed");
      return true;
    }
  }

  /// <summary>
  /// Maps ralveria state to a mode; RetryNeeded and InProgressInOtherProcess stay on V4 and are
  /// handled outside this mapping.
  /// </summary>
  internal static AppRuntimeMode ResolveTargetMode(MigrationState migrationState)
  {
    return migrationState switch
    {
      MigrationState.Never => AppRuntimeMode.V3,
      MigrationState.MustMigrate => AppRuntimeMode.Migration,
      MigrationState.AlreadyMigrated => AppRuntimeMode.V4,
      MigrationState.InProgressInOtherProcess => AppRuntimeMode.V4,
      MigrationState.RetryNeeded => AppRuntimeMode.V4,
      MigrationState.LegacyMigratedWithOldVersion => AppRuntimeMode.V3,
      MigrationState.VersionTooLowAfterMigration => AppRuntimeMode.V4,
      _ => throw new ArgumentOutOfRangeException(nameof(migrationState), migrationState, null),
    };
  }
}
