using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Contracts;
using EvriLix.Logging;

// ReSharper disable once CheckNamespace
namespace EvriLix.Services.IPC
{
    /// <summary>
    /// Answers the tray's query for the path of the main app's current log file.
    /// </summary>
    public class ClientLoggingGrpcService : IGrpcService<IClientLoggingGrpcService>, IClientLoggingGrpcService
    {
        public Task<string> GetCurrentLogsPath()
        {
            return Task.FromResult(LoggerConfigurer.GetCurrentLogsPath());
        }
    }
}
