/*
 * A single asynchronous call that refreshes lockers.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface ITrayLockerManagerGrpcService
    {
        Task RefreshLockers();
    }
}
