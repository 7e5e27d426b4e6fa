/*
 * Builds the full path of the JSON settings file by joining its fixed file name onto the
 * application data directory.
 */
namespace EvriLix.Shared;

internal static class AppSettingsConstants
{
    public const string APP_SETTINGS_FILE_NAME = "appsettings.json";

    public static readonly string APPS_SETTINGS_PATH = Path.Combine(Data.AppConstants.APP_DATA_PATH, APP_SETTINGS_FILE_NAME);
}
