using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Topics.UserOnboarding
{
    /// <summary>
    /// Contract for analytics events about the lockers created during onboarding.
    /// </summary>
    public interface IUserOnboardingLockerEventsService
    {
        Task CreateLockerAppFailure(string label);

        Task CreateLockerUserFailure(string label);

        Task CreateLockerAttempt(LockerSource lockerSource);

        Task CreateLockerSuccess(LockerSource lockerSource, Locker locker);
    }
}
