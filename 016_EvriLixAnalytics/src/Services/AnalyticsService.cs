using EvriLix.Shared.Contracts.Analytics;
using EvriLix.Shared.Data;

namespace EvriLix.Analytics.Services;

/// <summary>
/// Every overload is a no-op, so calls through this service send nothing.
/// </summary>
internal class AnalyticsService : IAnalyticsService
{
    public void SendEvent(AnalyticsEvent eventName)
    {
        // Not implemented for now.
    }

    public void SendEvent(AnalyticsEvent eventName, Dictionary<string, object> parameters)
    {
        // Not implemented for now.
    }

    public void SendEvent<T>(AnalyticsEvent eventName, T parametersObject)
        where T : class
    {
        // Not implemented for now.
    }
}
