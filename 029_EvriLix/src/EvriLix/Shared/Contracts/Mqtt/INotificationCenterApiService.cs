/*
 * Asynchronously fetches notification-center MQTT credentials from a request; cancellation is
 * optional, defaulting to none.
 */
using EvriLix.Shared;

namespace EvriLix.Shared.Contracts.Mqtt;

internal interface INotificationCenterApiService
{
    Task<MqttCredentialsResponse> GetNotificationCenterCredentials(
        MqttCredentialsRequest request,
        CancellationToken cancellationToken = default);
}
