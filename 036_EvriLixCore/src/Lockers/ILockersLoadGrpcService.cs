/*
 * Declares one async call, with no arguments, that loads lockers.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Lockers
{
    public interface ILockersLoadGrpcService
    {
        Task LoadLockers();
    }
}
