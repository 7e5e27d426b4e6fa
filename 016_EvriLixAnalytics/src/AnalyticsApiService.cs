/*
 * Sends analytics events and looks up the caller's country through two separate HTTP clients.
 * SendAnalyticsEvent wraps one named event, its parameters, the user properties and a client id
 * into an AnalyticsEventRequest, serialises it to JSON and posts it to the collect endpoint on the
 * analytics client. GetCountryCode queries the IP insights endpoint on the backend client and
 * parses the body into an IpInsightsResponse. Both check the response status before finishing, and
 * neither catches exceptions, so failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.Analytics;

internal class AnalyticsApiService : IAnalyticsApiService
{
    /// <summary>
    /// The path is relative, so it resolves against the analytics client's base address, with the
    /// measurement id and secret passed as query parameters.
    /// </summary>
    private const string REQUEST_URL = $"{ApiEndpoints.GA_SEND_EVENT}?measurement_id={AnalyticsConstants.MEASUREMENT_ID}&api_secret={AnalyticsConstants.API_SECRET}";

    private readonly AnalyticsHttpClient _analyticsHttpClient;
    private readonly BackendHttpClient _backendHttpClient;

    public AnalyticsApiService(AnalyticsHttpClient analyticsHttpClient, BackendHttpClient backendHttpClient)
    {
        _analyticsHttpClient = analyticsHttpClient;
        _backendHttpClient = backendHttpClient;
    }

    public async Task SendAnalyticsEvent(AnalyticsEvent name, Dictionary<string, object> parameters, UserProperties userProperties, Guid clientId)
    {
        var eventToSend = new AnalyticsEventRequest
        {
            ClientId = clientId,
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMicroseconds(),
            NonPersonalizedAds = true,
            UserProperties = userProperties,
            Events =
            [
                new Event
                {
                    Name = name,
                    Parameters = parameters,
                },
            ],
        };

        var content = new StringContent(await eventToSend.FromObjectToJson());

        var response = await _analyticsHttpClient.PostAsync(REQUEST_URL, content);

        // Status handling is left to this extension, and nothing here catches what it raises.
        await response.EnsureSuccessStatusCodeWithErrorBody();
    }

    public async Task<IpInsightsResponse> GetCountryCode(CancellationToken cancellationToken = default)
    {
        var response = await _backendHttpClient.GetAsync(ApiEndpoints.IP_INSIGHTS, cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<IpInsightsResponse>(cancellationToken: cancellationToken);
    }
}
