/*
 * Exposes each application setting as typed getters and setters over the shared settings manager.
 * Reads pass a selector to GetSetting, and writes pass a mutation lambda to UpdateSetting, so the
 * manager saves and announces every write. OnLoaded and OnChanged republish the manager's two
 * event streams with this repository as the value, so a subscriber can query settings straight
 * from the notification.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using R3;
using EvriLix.Shared.Contracts.AppSettings;
using IAppSettingsRepository = EvriLix.Shared.Contracts.IAppSettingsRepository;

namespace EvriLix.Shared;

internal class AppSettingsRepository : IAppSettingsRepository
{
    private readonly IAppSettingsManager _appSettingsManager;
    private readonly ITimeProvidersSource _timeProvidersSource;
    private readonly IRuntimeInformation _runtimeInformation;

    public AppSettingsRepository(IAppSettingsManager appSettingsManager, ITimeProvidersSource timeProvidersSource, IRuntimeInformation runtimeInformation)
    {
        _appSettingsManager = appSettingsManager;
        _timeProvidersSource = timeProvidersSource;
        _runtimeInformation = runtimeInformation;
    }

    /// <summary>
    /// Delivered on the default time provider. The manager shown completes its loaded subject right
    /// after its single emission, so a subscriber that attaches after loading gets no value.
    /// </summary>
    public Observable<IAppSettingsRepository> OnLoaded => _appSettingsManager
        .AppSettingsLoaded
        .ObserveOn(_timeProvidersSource.Default)
        .Select(_ => (IAppSettingsRepository)this);

    /// <summary>
    /// Marshalled to the dispatcher because changes come either from a caller's UpdateSetting or
    /// from the file watcher's debounced callback, which runs on another thread.
    /// </summary>
    public Observable<IAppSettingsRepository> OnChanged => _appSettingsManager
        .AppSettingsChanged
        .ObserveOn(_timeProvidersSource.Dispatcher)
        .Select(_ => (IAppSettingsRepository)this);

    public Task DisableAnalytics()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.AnalyticsEnabled = false; });
    }

    public Task EnableAnalytics()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.AnalyticsEnabled = true; });
    }

    public bool IsDarkMode() => _appSettingsManager.GetSetting(static settings => settings.DarkModeEnabled);

    public Task SetLightMode()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.DarkModeEnabled = false; });
    }

    public Task SetDarkMode()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.DarkModeEnabled = true; });
    }

    public bool IsAnalyticsEnabled() => _appSettingsManager.GetSetting(static settings => settings.AnalyticsEnabled);

    public int GetRestartCount() => _appSettingsManager.GetSetting(static settings => settings.RestartCounter);

    public Task IncrementRestartCount()
    {
        // This read-modify-write happens on the in-memory settings before the manager saves the
        // whole object, e.g. a counter of 2 is stored as 3.
        return _appSettingsManager.UpdateSetting(static settings => { settings.RestartCounter++; });
    }

    public Task ResetRestartCount()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.RestartCounter = 0; });
    }

    /// <summary>
    /// Returns the loaded setting, not AppModeReader.GetAppMode. Once that reader has resolved its
    /// Lazy value, a later SetAppRuntimeMode changes the file but not what the reader returns in
    /// this process.
    /// </summary>
    public Data.AppRuntimeMode GetAppRuntimeMode() => _appSettingsManager.GetSetting(static settings => settings.AppRuntimeMode);

    public Task SetAppRuntimeMode(Data.AppRuntimeMode mode)
    {
        // Not static because the lambda captures mode. The same holds for
        // SetLargeDeleteConfirmationSkipped.
        return _appSettingsManager.UpdateSetting(settings => { settings.AppRuntimeMode = mode; });
    }

    public bool GetStorageScanningEnabled() => _appSettingsManager.GetSetting(static settings => settings.StorageScanningEnabled);

    public Task EnableStorageScanning()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.StorageScanningEnabled = true; });
    }

    public Task DisableStorageScanning()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.StorageScanningEnabled = false; });
    }

    public bool GetStorageCleanupEnabled() => _appSettingsManager.GetSetting(static settings => settings.StorageCleanupEnabled);

    public Task EnableStorageCleanup()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.StorageCleanupEnabled = true; });
    }

    public Task DisableStorageCleanup()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.StorageCleanupEnabled = false; });
    }

    /// <summary>
    /// These size thresholds have no setters here, so they change only through the settings file or
    /// its defaults.
    /// </summary>
    public double GetBigLockerThresholdMb() => _appSettingsManager.GetSetting(static settings => settings.BigLockerThresholdMb);

    public double GetBigLockerWarningThresholdMb() => _appSettingsManager.GetSetting(static settings => settings.BigLockerWarningThresholdMb);

    public double GetMaxTreeUpdateRequestSizeMb() => _appSettingsManager.GetSetting(static settings => settings.MaxTreeUpdateRequestSizeMb);

    public bool GetStorageFixEnabled() => _appSettingsManager.GetSetting(static settings => settings.StorageFixEnabled);
    
    public Task EnableStorageFix()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.StorageFixEnabled = true; });
    }

    public Task DisableStorageFix()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.StorageFixEnabled = false; });
    }

    /// <summary>
    /// The DisableMigration flag is honoured only outside production. In production this always
    /// returns false, whatever the file says.
    /// </summary>
    public bool IsMigrationDisabled()
    {
        if (!_runtimeInformation.IsProd())
        {
            return _appSettingsManager.GetSetting(static settings => settings.DisableMigration);
        }
        
        // Prod runtime
        return false;
    }

    public bool IsWhatsNewShown() => _appSettingsManager.GetSetting(static settings => settings.WhatsNewShown);

    public Task SetWhatsNewShown()
    {
        return _appSettingsManager.UpdateSetting(static settings => { settings.WhatsNewShown = true; });
    }

    public bool IsLargeDeleteConfirmationSkipped()
        => _appSettingsManager.GetSetting(static settings => settings.LargeDeleteConfirmationSkipped);

    public Task SetLargeDeleteConfirmationSkipped(bool skipped)
    {
        return _appSettingsManager.UpdateSetting(settings => { settings.LargeDeleteConfirmationSkipped = skipped; });
    }
}
