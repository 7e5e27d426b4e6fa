/*
 * Asynchronous contract for cleaning up data once synced and for unauthenticating.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts.Cleanup
{
    public interface IDataCleanupGrpcService
    {
        Task CleanUpIfSynced();
        Task Unauthenticate();
    }
}
