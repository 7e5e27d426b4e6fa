/*
 * Defines the analytics entry point the UI services call: FireEvent overloads taking enum or
 * string labels, an optional numeric value, a custom dimension or an app-versus-tray flag, plus a
 * file-extension variant and a view-mode report.
 */
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.AnalyticsUI.Interfaces
{
    public interface IAnalyticsService
    {
        /// <summary>
        /// Leaving isMainApp null sends no app or tray marker; true and false each select one of
        /// the two markers in AnalyticsService.
        /// </summary>
        void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, bool? isMainApp = null);

        void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, string label, bool? isMainApp = null);

        void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, string label, ulong value);


        void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, AnalyticsLabel analyticsLabel);

        void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, AnalyticsLabel analyticsLabel, AnalyticsCustomDim analyticsCustom);

        void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, AnalyticsLabel analyticsLabel, ulong value);

        void FireEventWithFileExtension(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, string fileExtension);

        void FireViewModeAnalytics(bool cloudLocker, ViewEnum viewMode);
    }
}
