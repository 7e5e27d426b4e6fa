/*
 * Holds the app's user-adjustable flags and size thresholds as settable properties with defaults.
 * DefaultApplicationSettings and UnreadableApplicationSettings add no members, so they carry the
 * same defaults and differ from the base only by type, which code can test for.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

internal class ApplicationSettings
{
    public bool DarkModeEnabled { get; set; }

    public int RestartCounter { get; set; } = 0;

    public bool StorageCleanupEnabled { get; set; } = false;

	public bool DisableMigration { get; set; } = false;

	public bool WhatsNewShown { get; set; } = false;

	public bool LargeDeleteConfirmationSkipped { get; set; } = false;
    public AppRuntimeMode AppRuntimeMode { get; set; } = AppRuntimeMode.Prod;
    public bool StorageScanningEnabled { get; set; } = true;
    /// <summary>
    /// The two locker thresholds are megabyte values as doubles, defaulting to 10 and 20.
    /// </summary>
    public double BigLockerThresholdMb { get; set; } = 10;
    public double BigLockerWarningThresholdMb { get; set; } = 20;
    public double MaxTreeUpdateRequestSizeMb { get; set; } = 50d;
    
    public bool StorageFixEnabled { get; set; } = true;
    
    public bool AnalyticsEnabled { get; set; } = true;
}

internal class DefaultApplicationSettings : ApplicationSettings { }

internal class UnreadableApplicationSettings : DefaultApplicationSettings { }
