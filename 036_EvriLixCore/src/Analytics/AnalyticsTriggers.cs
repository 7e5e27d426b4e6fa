using System;
using System.Collections.Generic;
using EvriLix.Core.Analytics.Enums;

namespace EvriLix.Core.Analytics
{
    /// <summary>
    /// Fires analytics events from anywhere in the code; the analytics manager of the process
    /// listens to <see cref="EventFired"/> and sends them.
    /// </summary>
    public static class AnalyticsTriggers
    {
        public static event EventHandler<AnalyticsEvent> EventFired;

        public static void FireEvent(AnalyticsCategory category, AnalyticsAction action, string label = "", ulong? value = null, int? cm1 = null, string cd2 = "", string cd3 = "")
        {
            EventFired?.Invoke(null, new AnalyticsEvent(category.ToString(), action.ToString(), label, value, cm1, cd2, cd3));
        }

        public static void FireEvent(AnalyticsCategory category, AnalyticsAction action, AnalyticsLabel label, AnalyticsCustomDim customDim)
        {
            FireEvent(category, action, label.ToString(), cd2: customDim.ToString());
        }

        public static void FireEvent(AnalyticsCategory category, AnalyticsAction action, AnalyticsLabel label)
        {
            FireEvent(category, action, label.ToString());
        }

        public static void FireEvent(AnalyticsCategory category, AnalyticsAction action, AnalyticsLabel label, ulong value)
        {
            FireEvent(category, action, label.ToString(), value);
        }

        public static void FireEvent(AnalyticsCategory category, AnalyticsAction action, AnalyticsLabel label, string customDim)
        {
            FireEvent(category, action, label.ToString(), cd2: customDim);
        }

        /// <summary>
        /// The sync success form (016 SyncEventsService): the upload count goes to cm1, the download count to the
        /// value, and the two average speeds to cd2 and cd3.
        /// </summary>
        public static void FireEvent(AnalyticsCategory category, AnalyticsAction action, int cm1, ulong value, string label, ulong cd2, ulong cd3)
        {
            FireEvent(category, action, label, value, cm1, cd2.ToString(), cd3.ToString());
        }

        /// <summary>
        /// The file forms (016 CloudFileEventsService): one event per file group, labelled with the group's category,
        /// with its size in bytes as the value, its file count in cm1 and the custom dimension, if any, in cd2.
        /// </summary>
        public static void FireEvent(AnalyticsCategory category, AnalyticsAction action, IEnumerable<AnalyticsFileData> data)
        {
            FireEvent(category, action, null, data);
        }

        public static void FireEvent(AnalyticsCategory category, AnalyticsAction action, AnalyticsCustomDim? customDim, IEnumerable<AnalyticsFileData> data)
        {
            foreach (var file in data)
            {
                FireEvent(category, action, file.Extension, file.Size, file.Count, customDim?.ToString() ?? string.Empty);
            }
        }

        /// <summary>
        /// The topic services' form (016 Services/Topics): with trackEvent false the event is not handed on.
        /// </summary>
        public static void FireEvent(AnalyticsCategory category, AnalyticsAction action, bool trackEvent)
        {
            if (trackEvent)
            {
                FireEvent(category, action);
            }
        }
    }
}
