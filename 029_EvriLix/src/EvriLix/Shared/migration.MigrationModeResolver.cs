using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared;

/// <summary>
/// Single implementation of migration-state → app-mode decision.
/// Compares the mode needed by the migration state with the current app mode
/// and, when they differ, stores the new mode and requests an app restart.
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
        ILogger<MigrationModeResolver> logger
    )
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
        if (_appSettingsRepository.IsMigrationDisabled())
        {
            _logger.LogInformation("Migration checks disabled via appsettings");
            return null;
        }

        var currentMode = AppModeReader.GetAppMode();

        var migrationState = await _migrationManager.GetMigrationState(
            new UnlockSettings
            {
                IdentityId = _currentUserManager.User.Uuid,
                CachePath = AppConstants.RALVERIA_CACHE_PATH
            },
            cancellationToken
        );

        // Throws ArgumentOutOfRangeException for any state not listed in ResolveTargetMode.
        var targetMode = ResolveTargetMode(migrationState);

        // The remote state may already call for V4 while the local sync root
        // still holds data of an older version. In that case we stay in (or
        // switch to) Migration mode.
        if (targetMode is AppRuntimeMode.V4 && NeedsLocalMigration())
        {
            _logger.LogInformation(
                "Remote migration completed but sync root version is outdated, forcing local migration"
            );
            targetMode = AppRuntimeMode.Migration;
        }

        _logger.LogInformation(
            "Migration mode check: current={CurrentMode}, migrationState={MigrationState}, target={TargetMode}",
            currentMode,
            migrationState,
            targetMode
        );

        // Null means "no switch"; it is also returned when migration is disabled, so callers
        // cannot tell the two cases apart.
        if (currentMode == targetMode)
        {
            return null;
        }

        return targetMode;
    }

    public async Task<bool> ResolveModeAndRestartIfNeeded(CancellationToken cancellationToken)
    {
        var mode = await CheckForModeSwitch(cancellationToken);
        if (mode is null)
        {
            return false;
        }

        _logger.LogInformation(
            "App mode mismatch: switching from {CurrentMode} to {TargetMode}",
            AppModeReader.GetAppMode(),
            mode
        );

        // The mode is saved before the restart is requested so that the restarted process starts
        // in the new mode.
        await _appSettingsRepository.SetAppRuntimeMode(mode.Value);
        _appRestarter.RequestRestart();
        return true;
    }

    /// <summary>
    /// Checks whether the registered sync root is older than
    /// <see cref="CoreSettings.FirstRootVersionForV4"/>, in which case a local migration is needed.
    /// If the check fails, a local migration is assumed to be needed.
    /// </summary>
    private bool NeedsLocalMigration()
    {
        try
        {
            var user = _currentUserManager.User;
            // The sync root manager is pointed at the current user before any registration or
            // version query.
            _syncRootManager.SetUser(user.Id.ToString(), user.Email);

            if (!_syncRootManager.IsRegistered())
            {
                // With no registered sync root there is no local data to migrate, so the V4 target
                // stands.
                return false;
            }

            return _syncRootManager.GetSyncRootVersion() < CoreSettings.FirstRootVersionForV4;
        }
        catch (Exception exception)
        {
            _logger.LogWarning(
                exception,
                "Failed to check sync root version, assuming local migration is needed"
            );
            // On failure Migration mode is forced rather than V4, since starting V4 on an outdated
            // root is the case this check guards against.
            return true;
        }
    }

    internal static AppRuntimeMode ResolveTargetMode(MigrationState migrationState)
    {
        // InProgress maps to V3, not Migration, so a migration already running remotely leaves the
        // app in or returns it to V3. RetryNeeded and VersionTooLowAfterMigration still map to V4;
        // MigrationRetryService handles the retry.
        return migrationState switch
        {
            MigrationState.NotNeeded => AppRuntimeMode.V3,
            MigrationState.Required => AppRuntimeMode.Migration,
            MigrationState.InProgress => AppRuntimeMode.V3,
            MigrationState.RetryNeeded => AppRuntimeMode.V4,
            MigrationState.RootNeedsMigration => AppRuntimeMode.V4,
            MigrationState.MigrationCompleted => AppRuntimeMode.V4,
            MigrationState.VersionTooLowAfterMigration => AppRuntimeMode.V4,
            _ => throw new ArgumentOutOfRangeException(nameof(migrationState), migrationState, null)
        };
    }
}
