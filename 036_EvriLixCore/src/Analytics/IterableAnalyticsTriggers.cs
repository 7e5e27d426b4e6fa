using System;
using EvriLix.Core.Analytics.Enums;

namespace EvriLix.Core.Analytics
{
    /// <summary>
    /// Fires Iterable events from anywhere in the code, as <see cref="AnalyticsTriggers"/> does for the
    /// other analytics; the process's <see cref="IIterableAnalyticsManager"/> listens to
    /// <see cref="EventFired"/> once <see cref="AnalyticsManagerExtensions.EnableIterableAnalytics"/> has run.
    /// </summary>
    public static class IterableAnalyticsTriggers
    {
        public static event EventHandler<IterableEvent> EventFired;

        public static void FireIterableEvent(AnalyticsAction action, string email)
        {
            EventFired?.Invoke(null, new IterableEvent(action.ToString(), email));
        }
    }
}
