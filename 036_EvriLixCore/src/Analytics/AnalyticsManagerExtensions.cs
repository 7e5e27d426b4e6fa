using System;

namespace EvriLix.Core.Analytics
{
    /// <summary>
    /// Joins the analytics managers to the triggers that the code fires. The manager is resolved on the
    /// first event, not when it is enabled.
    /// </summary>
    public static class AnalyticsManagerExtensions
    {
        public static void EnableGoogleAnalytics(this Lazy<IAnalyticsManager> analyticsManager)
        {
            AnalyticsTriggers.EventFired += (_, analyticsEvent) => analyticsManager.Value.TriggerEvent(analyticsEvent);
        }

        public static void EnableIterableAnalytics(this Lazy<IIterableAnalyticsManager> iterableAnalyticsManager)
        {
            IterableAnalyticsTriggers.EventFired += (_, iterableEvent) => iterableAnalyticsManager.Value.TriggerIterableEvent(iterableEvent);
        }
    }
}
