/*
 * Gives the rest of the app named, typed accessors over the persisted application settings. Every
 * read passes a selector to the settings manager's GetSetting, and every write passes a mutation
 * delegate to UpdateSetting and returns its Task, so persistence and any locking stay inside the
 * manager. Callers that need settings present first can subscribe to OnLoaded, which emits this
 * repository once the manager signals a load.
 */
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Models.AppSettings;
using R3;
#pragma warning disable SA1402

namespace EvriLix.Shared.Services.AppSettings;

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
    /// A new pipeline is built on each access to this property. Load notifications are moved onto
    /// the default time provider before the repository itself is emitted, so subscribers can call
    /// the getters directly from the callback.
    /// </summary>
    public Observable<IAppSettingsRepository> OnLoaded =>
        _appSettingsManager
            .AppSettingsLoaded
            .ObserveOn(_timeProvidersSource.Default)
            .Select(_ =>
            {
                return this as IAppSettingsRepository;
            });

    /// <summary>
    /// Each toggle pair writes a fixed boolean; calling Enable twice leaves the same state, as the
    /// second update writes the same value.
    /// </summary>
    public Task DisableAnalytics() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.AnalyticsEnabled = false;
        });

    public Task EnableAnalytics() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.AnalyticsEnabled = true;
        });

    /// <summary>
    /// This getter and the others like it return the manager's current value synchronously, with no
    /// await.
    /// </summary>
    public bool IsDarkMode() =>
        _appSettingsManager.GetSetting(settings => settings.DarkModeEnabled);

    public Task SetLightMode() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.DarkModeEnabled = false;
        });

    public Task SetDarkMode() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.DarkModeEnabled = true;
        });

    public bool IsAnalyticsEnabled() =>
        _appSettingsManager.GetSetting(settings => settings.AnalyticsEnabled);

    public int GetRestartCount() =>
        _appSettingsManager.GetSetting(settings => settings.RestartCounter);

    /// <summary>
    /// The read and write of the counter happen inside one mutation delegate, so a counter of 2
    /// becomes 3 within a single update.
    /// </summary>
    public Task IncrementRestartCount() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.RestartCounter += 1;
        });

    public Task ResetRestartCount() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.RestartCounter = 0;
        });

    /// <summary>
    /// The static lambda captures nothing, unlike the setter below, which captures mode.
    /// </summary>
    public AppRuntimeMode GetAppRuntimeMode() =>
        _appSettingsManager.GetSetting(static settings => settings.AppRuntimeMode);

    public Task SetAppRuntimeMode(AppRuntimeMode mode) =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.AppRuntimeMode = mode;
        });

    public bool GetStorageScanningEnabled() =>
        _appSettingsManager.GetSetting(settings => settings.StorageScanningEnabled);

    public Task EnableStorageScanning() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.StorageScanningEnabled = true;
        });

    public Task DisableStorageScanning() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.StorageScanningEnabled = false;
        });

    public bool GetStorageCleanupEnabled() =>
        _appSettingsManager.GetSetting(settings => settings.StorageCleanupEnabled);

    public Task EnableStorageCleanup() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.StorageCleanupEnabled = true;
        });

    public Task DisableStorageCleanup() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.StorageCleanupEnabled = false;
        });

    /// <summary>
    /// The size thresholds are read-only here; this repository offers no setters for them.
    /// </summary>
    public double GetBigLockerThresholdMb() =>
        _appSettingsManager.GetSetting(settings => settings.BigLockerThresholdMb);

    public double GetBigLockerWarningThresholdMb() =>
        _appSettingsManager.GetSetting(settings => settings.BigLockerWarningThresholdMb);

    public double GetMaxTreeUpdateRequestSizeMb() =>
        _appSettingsManager.GetSetting(settings => settings.MaxTreeUpdateRequestSizeMb);

    public bool GetStorageFixEnabled() =>
        _appSettingsManager.GetSetting(settings => settings.StorageFixEnabled);

    public Task EnableStorageFix() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.StorageFixEnabled = true;
        });

    public Task DisableStorageFix() =>
        _appSettingsManager.UpdateSetting((settings) =>
        {
            settings.StorageFixEnabled = false;
        });

    /// <summary>
    /// On prod the &amp;&amp; short-circuits, so the stored DisableMigration flag is never read and
    /// this returns false whatever the file says.
    /// </summary>
    public bool IsMigrationDisabled()
    {
        // do this only for non-prod versions
        return !_runtimeInformation.IsProd() && _appSettingsManager.GetSetting(static settings => settings.DisableMigration);
    }

    public bool IsWhatsNewShown() => _appSettingsManager.GetSetting(settings => settings.WhatsNewShown);

    /// <summary>
    /// These one-way flags are only ever set to true here; nothing in this repository clears
    /// WhatsNewShown or FeedbackBannerDismissed.
    /// </summary>
    public Task SetWhatsNewShown() =>
        _appSettingsManager.UpdateSetting((settings) => settings.WhatsNewShown = true);

    public bool IsFeedbackBannerDismissed() => _appSettingsManager.GetSetting(settings => settings.FeedbackBannerDismissed);

    public Task SetFeedbackBannerDismissed() => _appSettingsManager.UpdateSetting((settings) => settings.FeedbackBannerDismissed = true);
}
