/*
 * Sends a developer exception-handling event: Unlock hands its five values to the base class,
 * which checks the user's stats-sharing setting before it calls the native catch-exception
 * function.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseAnalytics.Developer.ExceptionHandling;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Contracts;

namespace EvriLix.Analytics.Services.MooseAnalytics.Developer.ExceptionHandling
{
    public class MooseExceptionHandlingEventsService : MooseEventsService, IMooseExceptionHandlingEventsService
    {
        public MooseExceptionHandlingEventsService(IUserSettingsManager userSettingsManager) : base(userSettingsManager)
        {
        }

        public AnalyticsAppResult Unlock(
            int arbitraryIntegerValue,
            int code,
            string developerNote,
            string message,
            string name)
        {
            // Arguments reach the native function by position in this order, so swapping two
            // same-typed ones, such as the three strings, still compiles but records each value in
            // the wrong field.
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_developer_exceptionHandling_catchException,
                arbitraryIntegerValue,
                code,
                developerNote,
                message,
                name,
                LogSendingAnalyticsFailure);
        }
    }
}
