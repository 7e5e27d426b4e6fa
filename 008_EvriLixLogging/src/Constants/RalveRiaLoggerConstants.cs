using EvriLix.Shared.Data;

namespace EvriLix.Logging.Constants;

/// <summary>
/// Where the native RalveRia library writes its own log: one file per run, beside the app logs, named
/// with the prefix that the tray's clean-up looks for.
/// </summary>
public static class RalveRiaLoggerConstants
{
    public static readonly string RALVERIA_LOG_OUTPUT_DIRECTORY = AppConstants.LOGS_DIRECTORY_PATH;

    public static readonly string RALVERIA_LOG_FILE = Path.Combine(
        RALVERIA_LOG_OUTPUT_DIRECTORY, $"RalveRiaOutput-{DateTime.Now:yyyy-MM-dd-HHmmss}.log");
}
