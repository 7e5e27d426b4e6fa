using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Contracts;
using EvriLix.Logging.Constants;

namespace EvriLix.Logging.Services;

/// <summary>
/// Tells the desktop app where the tray writes its log and where the native core writes its own.
/// </summary>
public class TrayLoggingGrpcService : IGrpcService<ITrayLoggingGrpcService>, ITrayLoggingGrpcService
{
    public Task<string> GetRalveRiaLogsPath() => Task.FromResult(RalveRiaLoggerConstants.RALVERIA_LOG_OUTPUT_DIRECTORY);

    public Task<string> GetCurrentLogsPath() => Task.FromResult(LoggerConfigurer.GetCurrentLogsPath());
}
