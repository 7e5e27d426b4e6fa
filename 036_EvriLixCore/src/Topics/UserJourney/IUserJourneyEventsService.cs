/*
 * Declares one parameterless Task operation and nothing else.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.UserJourney
{
    public interface IUserJourneyEventsService
    {
        Task ContactSupportFromLockerLoadFail();
    }
}
