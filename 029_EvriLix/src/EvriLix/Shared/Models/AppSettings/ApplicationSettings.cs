/*
 * Defines the app-wide settings object with its defaults. It also declares a System.Text.Json
 * source-generated context that writes the settings, StorageValue and StorageKeyValuePair as
 * compact camelCase JSON.
 */
using System.Text.Json.Serialization;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Helpers.Json;

namespace EvriLix.Shared.Models.AppSettings;

/// <summary>
/// The application settings POCO class
/// Contains app-wide settings
/// </summary>
internal class ApplicationSettings
{
    /// <summary>
    /// These initializers give every new instance its defaults, and deserialization keeps them for
    /// any property missing from the JSON.
    /// </summary>
    public AppRuntimeMode AppRuntimeMode { get; set; } = AppRuntimeMode.RC;
    public bool StorageScanningEnabled { get; set; } = true;

    public double BigLockerThresholdMb { get; set; } = 10;
    public double BigLockerWarningThresholdMb { get; set; } = 20;
    public double MaxTreeUpdateRequestSizeMb { get; set; } = 50;
    public bool StorageFixEnabled { get; set; } = true;

    /// <summary>
    /// Booleans without an initializer, such as this one, default to false.
    /// </summary>
    public bool DarkModeEnabled { get; set; }

    public int RestartCounter { get; set; }

    public bool StorageCleanupEnabled { get; set; }

    public bool AnalyticsEnabled { get; set; } = true;

    public bool DisableMigration { get; set; }

    public bool WhatsNewShown { get; set; }

    public bool FeedbackBannerDismissed { get; set; }
}

[JsonSourceGenerationOptions(WriteIndented = false, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(ApplicationSettings))]
[JsonSerializable(typeof(StorageValue))]
[JsonSerializable(typeof(StorageKeyValuePair))]
internal partial class ApplicationSettingsSerializationContext : JsonSerializerContext;
