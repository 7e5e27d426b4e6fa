/*
 * Contract for asynchronously fetching the path of the current logs.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts
{
    public interface IClientLoggingGrpcService
    {
        Task<string> GetCurrentLogsPath();
    }
}
