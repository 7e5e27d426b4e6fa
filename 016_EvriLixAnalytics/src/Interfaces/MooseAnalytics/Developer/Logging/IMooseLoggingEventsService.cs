/*
 * Contract for sending a log message at a given level, returning an AnalyticsAppResult.
 */
using EvriLix.Analytics.Enums;

namespace EvriLix.Analytics.Interfaces.MooseAnalytics.Developer.Logging
{
    public interface IMooseLoggingEventsService
    {
        AnalyticsAppResult Log(int arbitraryIntegerValue, DalnerioLogLevel logLevel, string message);
    }
}
