/*
 * Contract for reporting a handled exception, through its Unlock method, by code, message, name
 * and developer note, returning a result code.
 */
using EvriLix.Analytics.Enums;

namespace EvriLix.Analytics.Interfaces.MooseAnalytics.Developer.ExceptionHandling
{
    public interface IMooseExceptionHandlingEventsService
    {
        AnalyticsAppResult Unlock(
            int arbitraryIntegerValue,
            int code,
            string developerNote,
            string message,
            string name
        );
    }
}
