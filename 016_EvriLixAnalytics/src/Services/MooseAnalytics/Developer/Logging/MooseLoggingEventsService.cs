/*
 * Sends a developer log event: Log passes its integer, level and message to the base class's
 * three-argument SendAnalytics, which returns ShareStatsDisabled without calling the native
 * function when stats sharing is off.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseAnalytics.Developer.Logging;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Contracts;

namespace EvriLix.Analytics.Services.MooseAnalytics.Developer.Logging
{
    public class MooseLoggingEventsService : MooseEventsService, IMooseLoggingEventsService
    {
        public MooseLoggingEventsService(IUserSettingsManager userSettingsManager) : base(userSettingsManager)
        {
        }

        public AnalyticsAppResult Log(
            int arbitraryIntegerValue,
            DalnerioLogLevel logLevel,
            string message)
        {
            // The result comes from the base class, so callers see either ShareStatsDisabled or
            // whatever CallMooseFunction returns for this call.
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_developer_logging_log,
                arbitraryIntegerValue,
                logLevel,
                message,
                LogSendingAnalyticsFailure);
        }
    }
}
