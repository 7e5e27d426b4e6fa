/*
 * Declares one call that reports an error to analytics by log level, numeric code and message.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.LibMoose;

namespace EvriLix.Analytics.Interfaces
{
    public interface IAnalyticsLogger
    {
        AnalyticsAppResult LogErrorToAnalyticsByCode(DalnerioLogLevel logLevel, int errorCode, string message);
    }
}
