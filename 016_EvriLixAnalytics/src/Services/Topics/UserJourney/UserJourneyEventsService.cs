/*
 * Turns a click on contact support, made after a locker failed to load, into one UserJourney
 * analytics event with action OpenLocker and label OpenLockerFailedSupportClicked, completing
 * synchronously.
 */
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.UserJourney;
using System.Threading.Tasks;

namespace EvriLix.Analytics.Services.Topics.UserJourney
{
    [GrpcService]
    public class UserJourneyEventsService : IUserJourneyEventsService
    {
        public Task ContactSupportFromLockerLoadFail()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserJourney, AnalyticsAction.OpenLocker, AnalyticsLabel.OpenLockerFailedSupportClicked);
            return Task.CompletedTask;
        }
    }
}
