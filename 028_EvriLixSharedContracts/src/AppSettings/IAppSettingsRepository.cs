using System.Threading.Tasks;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using R3;

namespace EvriLix.Shared.Contracts.AppSettings;

/// <summary>
/// Service responsible for reading and writing App Settings
/// </summary>
public interface IAppSettingsRepository
{
    /// <summary>
    /// Emits when the settings are loaded
    /// </summary>
    Observable<IAppSettingsRepository> OnLoaded { get; }

    /// <summary>
    /// Disable sending Analytics
    /// </summary>
    Task DisableAnalytics();
    
    /// <summary>
    /// Enable sending Analytics
    /// </summary>
    Task EnableAnalytics();

    /// <summary>
    /// Checks if Dark theme is enabled
    /// </summary>
    bool IsDarkMode();
    
    /// <summary>
    /// Set Light theme (Dark theme disabled)
    /// </summary>
    Task SetLightMode();
    
    /// <summary>
    /// Set Dark theme
    /// </summary>
    Task SetDarkMode();

    /// <summary>
    /// Checks if Analytics is enabled
    /// </summary>
    bool IsAnalyticsEnabled();

    /// <summary>
    /// Get current restart count
    /// </summary>
    /// <returns>Current restart count</returns>
    int GetRestartCount();

    /// <summary>
    /// Increment restart count
    /// </summary>
    Task IncrementRestartCount();

    /// <summary>
    /// Reset restart count to 0
    /// </summary>
    Task ResetRestartCount();

    /// <summary>
    /// True if storage scanning is enabled
    /// </summary>
    bool GetStorageScanningEnabled();

    /// <summary>
    /// Enable storage scanning
    /// </summary>
    Task EnableStorageScanning();

    /// <summary>
    /// Disable storage scanning
    /// </summary>
    Task DisableStorageScanning();

    /// <summary>
    /// True if storage cleanup is enabled
    /// </summary>
    bool GetStorageCleanupEnabled();

    /// <summary>
    /// Enable storage cleanup
    /// </summary>
    Task EnableStorageCleanup();

    /// <summary>
    /// Disable storage cleanup
    /// </summary>
    Task DisableStorageCleanup();

    /// <summary>
    /// Get threshold after which large locker should be indicated with icons and info
    /// </summary>
    double GetBigLockerThresholdMb();
    
    /// <summary>
    /// Get the warning threshold (MB) for large lockers
    /// </summary>
    double GetBigLockerWarningThresholdMb();
    
    /// <summary>
    /// Get threshold after which file in filetree can have different size in local and remote.
    /// If size change is less than this value client wont try to upload file to server during re-scan.
    /// </summary>
    double GetMaxTreeUpdateRequestSizeMb();

    /// <summary>
    /// True if storage fix is enabled
    /// </summary>
    bool GetStorageFixEnabled();

    /// <summary>
    /// Enable storage fix
    /// </summary>
    Task EnableStorageFix();

    /// <summary>
    /// Disable storage fix
    /// </summary>
    Task DisableStorageFix();

    /// <summary>
    /// Get application runtime mode
    /// </summary>
    AppRuntimeMode GetAppRuntimeMode();

    /// <summary>
    /// Set application runtime mode
    /// </summary>
    Task SetAppRuntimeMode(AppRuntimeMode mode);

    /// <summary>
    /// Whether migration is disabled
    /// </summary>
    bool IsMigrationDisabled();

    /// <summary>
    /// Whether the What's New announcement has already been shown
    /// </summary>
    bool IsWhatsNewShown();

    /// <summary>
    /// Mark the What's New announcement as shown
    /// </summary>
    Task SetWhatsNewShown();

    /// <summary>
    /// Whether the feedback banner has been dismissed
    /// </summary>
    bool IsFeedbackBannerDismissed();

    /// <summary>
    /// Mark the feedback banner as dismissed
    /// </summary>
    Task SetFeedbackBannerDismissed();
}
