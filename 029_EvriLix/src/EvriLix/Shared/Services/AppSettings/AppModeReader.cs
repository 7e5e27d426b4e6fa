/*
 * Resolves the app's runtime mode by parsing the settings file at
 * AppSettingsConstants.APPS_SETTINGS_PATH, with enum values read as names, and falls back to
 * Installed when that fails. Internal code can replace the result through OverrideMode without
 * touching the file.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Constants;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Models.AppSettings;

namespace EvriLix.Shared.Services.AppSettings;

/// <summary>
/// Reads AppMode from the settings file without full dependency injection.
/// </summary>
public class AppModeReader
{
    private static AppRuntimeMode? _overrideMode = null;
    internal static AppRuntimeMode? OverrideMode
    {
        get => _overrideMode;
        set => _overrideMode = value;
    }

    /// <summary>
    /// Lazy runs GetAppModeImpl at most once, on the first GetAppMode call that finds no override,
    /// so later edits to the file are not seen by this process.
    /// </summary>
    private static readonly Lazy<AppRuntimeMode> _appMode = new Lazy<AppRuntimeMode>(GetAppModeImpl);

    public static AppRuntimeMode GetAppMode()
    {
        // An override set later still wins over the cached value, and setting it back to null
        // returns to the value read from the file.
        return OverrideMode ?? _appMode.Value;
    }
    
    private static AppRuntimeMode GetAppModeImpl()
    {
        try
        {
            string settingsFileContent = File.ReadAllText(AppSettingsConstants.APPS_SETTINGS_PATH);
            var jsonOptions = new JsonSerializerOptions
            {
                Converters = { new JsonStringEnumConverter() }
            };
            var settings = JsonSerializer.Deserialize<ApplicationSettings>(settingsFileContent, jsonOptions);
            return settings?.AppRuntimeMode ?? AppRuntimeMode.Installed;
        }
        catch
        {
            // A missing file, malformed JSON or an unknown enum name all end here, giving the same
            // Installed result as a null deserialization result.
            return AppRuntimeMode.Installed;
        }
    }
}
