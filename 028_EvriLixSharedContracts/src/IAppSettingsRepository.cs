/*
 * Holds application settings behind synchronous getters and async setters or toggles, and
 * publishes the repository itself through the OnLoaded and OnChanged observables so subscribers
 * can read the values again from it.
 */
using System.Threading.Tasks;

using EvriLix.Shared.Data;

using R3;

namespace EvriLix.Shared.Contracts;

public interface IAppSettingsRepository
{
    Observable<IAppSettingsRepository> OnLoaded { get; }

    Observable<IAppSettingsRepository> OnChanged { get; }

    Task DisableAnalytics();

    Task EnableAnalytics();

    bool IsDarkMode();

    Task SetLightMode();

    Task SetDarkMode();

    bool IsAnalyticsEnabled();

    /// <summary>
    /// The restart count is read synchronously and changed only through the increment and reset
    /// tasks.
    /// </summary>
    int GetRestartCount();

    Task IncrementRestartCount();

    Task ResetRestartCount();

    bool GetStorageScanningEnabled();

    Task EnableStorageScanning();

    Task DisableStorageScanning();

    bool GetStorageCleanupEnabled();

    Task EnableStorageCleanup();

    Task DisableStorageCleanup();

    /// <summary>
    /// The three size limits are returned as megabyte values in double precision.
    /// </summary>
    double GetBigLockerThresholdMb();

    double GetBigLockerWarningThresholdMb();

    double GetMaxTreeUpdateRequestSizeMb();

    bool GetStorageFixEnabled();

    Task EnableStorageFix();

    Task DisableStorageFix();

    AppRuntimeMode GetAppRuntimeMode();

    Task SetAppRuntimeMode(AppRuntimeMode mode);

    bool IsMigrationDisabled();

    bool IsWhatsNewShown();

    Task SetWhatsNewShown();

    bool IsLargeDeleteConfirmationSkipped();

    Task SetLargeDeleteConfirmationSkipped(bool skipped);
}
