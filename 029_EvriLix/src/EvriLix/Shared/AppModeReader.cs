/*
 * Resolves the app's runtime mode by reading the settings JSON, where enum values may be names,
 * and caches the result in a Lazy for the rest of the process. A missing or malformed file, a
 * failed read or a JSON null document all yield Production.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

public class AppModeReader
{
    /// <summary>
    /// When non-null, this is returned instead of the cached mode, and the settings file is not
    /// read at all.
    /// </summary>
    internal static AppRuntimeMode? OverrideMode { get; set; }

    private static readonly Lazy<AppRuntimeMode> _appMode = new(GetAppModeImpl);

    public static AppRuntimeMode GetAppMode() => OverrideMode ?? _appMode.Value;

    private static AppRuntimeMode GetAppModeImpl()
    {
        try
        {
            string fileContent = File.ReadAllText(AppSettingsConstants.APPS_SETTINGS_PATH);

            JsonSerializerOptions options = new()
            {
                Converters = { new JsonStringEnumConverter() },
            };

            ApplicationSettings? settings = JsonSerializer.Deserialize<ApplicationSettings>(fileContent, options);

            return settings?.AppRuntimeMode ?? AppRuntimeMode.Production;
        }
        catch
        {
            // Default to Production on any error
            return AppRuntimeMode.Production;
        }
    }
}
