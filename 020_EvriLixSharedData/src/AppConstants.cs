/*
 * Central app identifiers, folder names and local data paths, plus the keys used for metadata
 * attached to exceptions.
 */
using System;
using System.IO;

namespace EvriLix.Shared.Data;

public static class AppConstants
{
    public const string APP_ID = "BF7B051B-2E2E-4E1D-B1A3-D58723D30E1E";
    /// <summary>
    /// Resolved at runtime under the user's local application data folder. It can use
    /// APP_DATA_FOLDER_NAME, declared below, because that is a const.
    /// </summary>
    public static readonly string APP_DATA_PATH = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        APP_DATA_FOLDER_NAME);

    public const string APP_DATA_FOLDER_NAME = "EvriLix";

    public const string APP_DISPLAY_NAME = "EvriLix";
    /// <summary>
    /// MSIX_PACKAGE_NAME reuses this value, so changing it changes both.
    /// </summary>
    public const string APP_USER_MODEL_ID = $"BrareVan.{APP_DISPLAY_NAME}";
    public const string MSIX_PACKAGE_NAME = APP_USER_MODEL_ID;
    public const string MSIX_APPLICATION_ID = $"{APP_DISPLAY_NAME}.App";
    public const string MY_FILES_DIR = "My Files";
    public const string SHARED_WITH_ME_DIR = "Shared with me (Coming soon)";
    public const string APP_WRAPPER_EXECUTABLE = $"{APP_DISPLAY_NAME}.exe";
    public const string APP_ENTRY_ASSEMBLY = "DalneRio.dll";

    // Metadata
    public const string EXCEPTION_DATA_KEY_ERROR_BODY = "RequestErrorBody";
    public const string EXCEPTION_DATA_KEY_CALLER_PATH = "CallerFileName";
    public const string EXCEPTION_DATA_KEY_SOURCE_TYPE = "ExceptionSourceType";
    public const string EXCEPTION_DATA_KEY_THROTTLED_SKIPPED = "ThrottledOccurrencesSkipped";

    // Logs
    public static readonly string RALVERIA_LOGGER_NAME = "EvriLix.RalveRiaLogger";
    /// <summary>
    /// Static initializers run in textual order, so these paths must stay below APP_DATA_PATH, or
    /// they would read it as null.
    /// </summary>
    public static readonly string RALVERIA_CACHE_PATH = Path.Combine(APP_DATA_PATH, "ralveria");
    public static readonly string LOGS_DIRECTORY_PATH = Path.Combine(APP_DATA_PATH, "logs");
}
