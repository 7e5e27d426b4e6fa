/*
 * Contract for asynchronously fetching two log paths: the RalveRia logs and the current logs.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts
{
    public interface ITrayLoggingGrpcService
    {
        Task<string> GetRalveRiaLogsPath();
        Task<string> GetCurrentLogsPath();
    }
}
