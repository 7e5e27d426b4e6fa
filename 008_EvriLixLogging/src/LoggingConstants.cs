/*
 * Holds file names, target names and layout-renderer templates for two log outputs, plus an
 * activity database path, all rooted at the shared logs directory.
 */
using System.IO;
using EvriLix.Shared.Data;

namespace EvriLix.Logging;

static class LoggingConstants
{
    /// <summary>
    /// The ${shortdate} placeholder is expanded by the logging library when the file is written,
    /// giving one file per day.
    /// </summary>
    internal const string APP_LOGS_FILE_NAME = "app-${shortdate}.log";
    internal const string RALVERIA_LOGS_FILE_NAME = "ralveria-${shortdate}.log";
    internal const string ACTIVITY_DB_NAME = "activity.nllog";

    internal const string APP_LOGS_TARGET_NAME = "App";
    internal const string RALVERIA_LOGS_TARGET_NAME = "RalveRia";

    internal const string INTERNAL_LOGGER_NAME_PREFIX = "EvriLix";

    /// <summary>
    /// The when clause adds the operation-id scope property in brackets, left-aligned and padded or
    /// cut to exactly 8 characters, only when that property is non-empty. Otherwise the logger name
    /// runs straight into the arrow.
    /// </summary>
    internal const string LOGS_LAYOUT =
        "${date:format=HH\\:mm\\:ss.ffff} " +
        "${level:uppercase=true:padding=-5} " +
        "${logger:shortName=true}" +
        "${when:when=length('${scopeproperty:operation-id}')>0:inner=[${scopeproperty:operation-id:padding=-8:fixedLength=true}]}" +
        " -> ${obfuscated-message} ${obfuscated-exception}";

    /// <summary>
    /// RalveRia lines show the raw message with the unmanaged thread id.
    /// </summary>
    internal const string RALVERIA_LOGS_LAYOUT =
        "${date:format=HH\\:mm\\:ss.ffff} " +
        "${level:uppercase=true:padding=-5} " +
        "[${scopeproperty:unmanaged-thread-id}] " +
        "${message}";

    /// <summary>
    /// Computed once at type initialisation. The date placeholder stays in the path string for the
    /// logging library to expand.
    /// </summary>
    internal static readonly string APP_LOGS_FULL_PATH = Path.Combine(AppConstants.LOGS_DIRECTORY_PATH, $"{APP_LOGS_FILE_NAME}");
    internal static readonly string RALVERIA_LOGS_FULL_PATH = Path.Combine(AppConstants.LOGS_DIRECTORY_PATH, $"{RALVERIA_LOGS_FILE_NAME}");
    internal static readonly string ACTIVITY_DB_PATH = Path.Combine(AppConstants.LOGS_DIRECTORY_PATH, $"{ACTIVITY_DB_NAME}");
}
