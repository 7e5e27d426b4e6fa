/*
 * Reports locker creation that happens during user onboarding, following the same create pattern
 * as the cloud locker events service. Here the generic events use the Signup category, and every
 * locker-management report uses the UserOnboarding trigger. Failures only reach the
 * locker-management service with the hardcoded locker; they fire no generic event.
 */
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.LockerManagement;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.UserOnboarding;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using System.Threading.Tasks;

namespace EvriLix.Analytics.Services.Topics.UserOnboarding
{
    [GrpcService]
    public class UserOnboardingLockerEventsService : IUserOnboardingLockerEventsService
    {
        private readonly IMooseLockerManagementEventsService _mooseLockerManagementEventsService;

        public UserOnboardingLockerEventsService(IMooseLockerManagementEventsService mooseLockerManagementEventsService)
        {
            _mooseLockerManagementEventsService = mooseLockerManagementEventsService;
        }

        /// <summary>
        /// The label parameter is accepted but not used. Only the app/user distinction reaches the
        /// failure report.
        /// </summary>
        public Task CreateLockerAppFailure(string label)
        {
            CreateLockerFailure(true);

            return Task.CompletedTask;
        }

        public Task CreateLockerUserFailure(string label)
        {
            CreateLockerFailure(false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// MooseHelper.GetFailureEventStatus picks the failure status from isAppStatus, and the
        /// hardcoded locker is used because no Locker is supplied.
        /// </summary>
        private void CreateLockerFailure(bool isAppStatus)
        {
            _mooseLockerManagementEventsService.CreateLocker(MooseHelper.GetFailureEventStatus(isAppStatus), DalnerioEventTrigger.UserOnboarding, MooseHelper.GetHardcodedLocker());
        }

        /// <summary>
        /// Fires a Signup attempt event labelled with the source's display name, then reports an
        /// Attempt on the hardcoded locker.
        /// </summary>
        public Task CreateLockerAttempt(LockerSource lockerSource)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Signup, AnalyticsAction.CreateLockerAttempt, lockerSource.ToDisplayName());

            _mooseLockerManagementEventsService.CreateLocker(DalnerioEventStatus.Attempt, DalnerioEventTrigger.UserOnboarding, MooseHelper.GetHardcodedLocker());

            return Task.CompletedTask;
        }

        /// <summary>
        /// The Signup success event fires even for a null locker. The locker-management Success
        /// report needs a real locker, so it is skipped in that case.
        /// </summary>
        public Task CreateLockerSuccess(LockerSource lockerSource, Locker locker)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Signup, AnalyticsAction.CreateLockerSuccess, lockerSource.ToDisplayName());

            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.CreateLocker(DalnerioEventStatus.Success, DalnerioEventTrigger.UserOnboarding, locker);

            return Task.CompletedTask;
        }
    }
}
