/*
 * Implements IAnalyticsService's three SendEvent overloads for a name alone, a parameter
 * dictionary or a class-typed parameter object; their bodies are empty, so every call returns
 * without side effects.
 */
using System.Collections.Generic;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Analytics;

internal class AnalyticsService : IAnalyticsService
{
    public void SendEvent(AnalyticsEvent eventName)
    {
    }

    public void SendEvent(AnalyticsEvent eventName, Dictionary<string, object> parameters)
    {
    }

    public void SendEvent<T>(AnalyticsEvent eventName, T parametersObject)
        where T : class
    {
    }
}
