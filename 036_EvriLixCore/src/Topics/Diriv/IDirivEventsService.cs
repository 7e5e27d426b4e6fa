/*
 * Declares async start, success and failure events for a locker Diriv fix.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.Diriv
{
    public interface IDirivEventsService
    {
        Task LockerDirivFixStart();

        Task LockerDirivFixSuccess();

        Task LockerDirivFixFail();
    }
}
