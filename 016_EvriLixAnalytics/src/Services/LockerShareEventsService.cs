/*
 * Turns the outcome of a shared-locker operation into one analytics event in the LockerShare
 * category, using the static AnalyticsTriggers.FireEvent. Its ten methods cover five operations,
 * each with a success and a failure method: accept, decline, leave, owner removal and create.
 */
using EvriLix.Analytics.Interfaces;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;

namespace EvriLix.Analytics.Services
{
    public class LockerShareEventsService : ILockerShareEventsService
    {
        /// <summary>
        /// No method here checks a share-stats setting or catches exceptions, so any exception from
        /// FireEvent reaches the caller.
        /// </summary>
        public void LockerShareAcceptFail()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedAcceptFail);
        }

        /// <summary>
        /// Every Success method fires the matching action whose name ends in Pass, and every Fail
        /// method fires the action ending in Fail.
        /// </summary>
        public void LockerShareAcceptSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedAcceptPass);
        }

        public void LockerShareDeclineFail()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedDeclineFail);
        }

        public void LockerShareDeclineSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedDeclinePass);
        }

        /// <summary>
        /// Leaving a locker is reported under the LockerSharedLeave actions.
        /// </summary>
        public void LockerShareLeaveLockerFail()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedLeaveFail);
        }

        public void LockerShareLeaveLockerSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedLeavePass);
        }

        /// <summary>
        /// Owner removal has its own pair of actions, separate from leaving.
        /// </summary>
        public void LockerShareOwnerRemoveFail()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedOwnerRemoveFail);
        }

        public void LockerShareOwnerRemoveSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedOwnerRemovePass);
        }

        /// <summary>
        /// Create fires the LockerSharedCreate actions in the same LockerShare category as the
        /// other operations.
        /// </summary>
        public void LockerShareCreateFail()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedCreateFail);
        }

        public void LockerShareCreateSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.LockerSharedCreatePass);
        }
    }
}
