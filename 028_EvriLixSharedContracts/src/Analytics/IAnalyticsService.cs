using System.Collections.Generic;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.Analytics;

/// <summary>
/// Interface for the Analytics service
/// </summary>
public interface IAnalyticsService
{
    /// <summary>
    /// Sends an event to be tracked by UserLeap, like a button click
    /// UserLeap requires parameters to be used
    /// </summary>
    /// <param name="eventName">
    /// Event name to be used - matching the event in UserLeap
    /// </param>
    void SendEvent(AnalyticsEvent eventName);

    /// <summary>
    /// Sends an event to be tracked by UserLeap, like a button click
    /// UserLeap requires parameters to be used
    /// </summary>
    /// <param name="eventName">
    /// Event name to be used - matching the event in UserLeap
    /// </param>
    /// <param name="parameters">
    /// Parameters for the event - matching the event in UserLeap
    /// </param>
    void SendEvent(AnalyticsEvent eventName, Dictionary<string, object> parameters);
    
    /// <summary>
    /// Sends an event to be tracked by UserLeap, like a button click
    /// UserLeap requires parameters to be used
    /// </summary>
    /// <param name="eventName">
    /// Event name to be used - matching the event in UserLeap
    /// </param>
    /// <param name="parametersObject">
    /// Parameters for the event - matching the event in UserLeap
    /// </param>
    void SendEvent<T>(AnalyticsEvent eventName, T parametersObject) where T : class;
}
