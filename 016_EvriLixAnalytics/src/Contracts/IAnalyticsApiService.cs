/*
 * Declares the two remote calls of the analytics module: posting one event with user properties
 * and a client id, and looking up the caller's country code.
 */
using EvriLix.Analytics.Models.Requests;
using EvriLix.Analytics.Models.Responses;
using EvriLix.Shared.Data;

namespace EvriLix.Analytics.Contracts;

internal interface IAnalyticsApiService
{
    Task SendAnalyticsEvent(AnalyticsEvent name, Dictionary<string, object> parameters, UserProperties userProperties, Guid clientId);

    Task<IpInsightsResponse> GetCountryCode(CancellationToken cancellationToken = default);
}
