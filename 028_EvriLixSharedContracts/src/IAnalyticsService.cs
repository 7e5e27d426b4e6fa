/*
 * Sends a named analytics event, either bare, with a string-keyed parameter dictionary, or with
 * any class instance as its parameters.
 */
using System.Collections.Generic;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts
{
    public interface IAnalyticsService
    {
        void SendEvent(AnalyticsEvent eventName);

        void SendEvent(AnalyticsEvent eventName, Dictionary<string, object> parameters);

        void SendEvent<T>(AnalyticsEvent eventName, T parametersObject) where T : class;
    }
}
