/*
 * Sends analytics events to the collect endpoint through one HTTP client and fetches the caller's
 * country from the backend through another. An event call builds a single-event request stamped
 * with the current UTC time in microseconds, serialises it, posts it and throws on a non-success
 * status. The country call gets the insights endpoint, checks the status the same way and only
 * then deserialises the body.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using EvriLix.Analytics.Constants;
using EvriLix.Analytics.Contracts;
using EvriLix.Analytics.Models.Requests;
using EvriLix.Analytics.Models.Responses;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.Analytics.Services;

internal class AnalyticsApiService : IAnalyticsApiService
{
    /// <summary>
    /// Built at compile time from constants, so every post carries the measurement id and secret in
    /// its query string without runtime formatting.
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
        // NonPersonalizedAds is always true and the events array always holds exactly one event,
        // so the parameters given here become that single event's params.
        var request = new AnalyticsEventRequest()
        {
            ClientId = clientId,
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMicroseconds(),
            NonPersonalizedAds = true,
            UserProperties = userProperties,
            Events = new[]
            {
                new Event()
                {
                    Name = name,
                    Parameters = parameters
                }
            }
        };

        var jsonContent = new StringContent(await request.FromObjectToJson());

        // No cancellation token is passed, so a caller cannot cancel the post.
        var response = await _analyticsHttpClient.PostAsync(REQUEST_URL, jsonContent, default);

        // Throws when the status is not a success, so callers see failed posts as exceptions
        // rather than a returned status.
        await response.EnsureSuccessStatusCodeWithErrorBody();
    }

    public async Task<IpInsightsResponse> GetCountryCode(CancellationToken cancellationToken = default)
    {
        var response = await _backendHttpClient.GetAsync(ApiEndpoints.IP_INSIGHTS, cancellationToken);

        await response.EnsureSuccessStatusCodeWithErrorBody();

        // Reached only after a success status; the same token also covers reading and
        // deserialising the body.
        return await response.Content.FromJsonToObject<IpInsightsResponse>(cancellationToken: cancellationToken);
    }
}
