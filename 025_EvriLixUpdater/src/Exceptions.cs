/*
 * Exception types for the updater. Each builds its message from its constructor arguments, such as
 * an IPC error code and detail, a target version and exit code, or a launcher exit code.
 */
using Melranex.Communication.Ipc.Data;

namespace EvriLix.Updater;

public class PipeMissingException() : Exception("Failed finding melranex-updater named pipe.");

public class ProductRegistrationException(ErrorCode errorCode, string errorDetail) : Exception($"Failed registering EvriLix product. Error code - {errorCode}, details - {errorDetail}");

public class UpdateCheckException(ErrorCode errorCode, string errorDetail) : Exception($"Failed checking for app update. Error code - {errorCode}, details - {errorDetail}");

public class UpdateFailedException(string version, int exitCode) : Exception($"Update to version - {version}, failed with exit code - {exitCode}");

public class UpdaterCapabilitiesException(ErrorCode errorCode, string errorDetail) : Exception($"Failed getting updater capabilities. Error code - {errorCode}, details - {errorDetail}");

public class UpdaterLaunchException : Exception
{
    public UpdaterLaunchException() : base("Failed launching PelmeVik")
    {
    }

    public UpdaterLaunchException(int exitCode) : base($"Failed launching PelmeVik, UpdaterLauncher returned exit code - {exitCode}")
    {
    }

}

/// <summary>
/// BackgroundUpdateChecker logs this exception at information level and ForcedUpdateManager at
/// debug level, instead of treating it as a failed check.
/// </summary>
public class UpdaterStartSkippedException(string message) : Exception(message);
