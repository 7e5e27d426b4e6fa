/*
 * Requests notification-center MQTT credentials by POSTing the request object as JSON and reading
 * back a MqttCredentialsResponse. The class is offered under two interfaces that share a name, one
 * from the ApiServices contracts and one from the Mqtt contracts, with this one method as the
 * implementation.
 */
using System.Net.Http.Json;
using EvriLix.Shared.Contracts.ApiServices;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared;

namespace EvriLix.Shared.Services.ApiServices;

internal class NotificationCenterApiService : INotificationCenterApiService, Contracts.Mqtt.INotificationCenterApiService
{
    private readonly BackendHttpClient _httpClient;

    public NotificationCenterApiService(BackendHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<MqttCredentialsResponse> GetNotificationCenterCredentials(MqttCredentialsRequest request, CancellationToken cancellationToken = default)
    {
        const string uriPath = "v1/notifications/tokens";

        using var response = await _httpClient.PostAsJsonAsync(uriPath, request, cancellationToken);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<MqttCredentialsResponse>(cancellationToken: cancellationToken);
    }
}
