/*
 * Abstracts the two analytics HTTP calls, sending an event and fetching the caller's country code,
 * so that AnalyticsUserPropertiesProvider depends on this interface rather than on
 * AnalyticsApiService.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared;
using EvriLix.Shared.Data;

namespace EvriLix.Analytics;

internal interface IAnalyticsApiService
{
    /// <summary>
    /// See <see cref="AnalyticsApiService.SendAnalyticsEvent"/>.
    /// </summary>
    Task SendAnalyticsEvent(AnalyticsEvent name, Dictionary<string, object> parameters, UserProperties userProperties, Guid clientId);

    /// <summary>
    /// See <see cref="AnalyticsApiService.GetCountryCode"/>.
    /// </summary>
    Task<IpInsightsResponse> GetCountryCode(CancellationToken cancellationToken = default);
}
