/*
 * Declares one cancellable asynchronous call that exchanges an MQTT credentials request for an
 * MQTT credentials response.
 */
using EvriLix.Shared;

namespace EvriLix.Shared.Contracts.ApiServices;

internal interface INotificationCenterApiService
{
    Task<MqttCredentialsResponse> GetNotificationCenterCredentials(
        MqttCredentialsRequest request,
        CancellationToken cancellationToken = default);
}
