/*
 * Declares an asynchronously disposable MQTT client built on MQTTnet types. It connects to a URI
 * with a client ID and credentials, publishes an object to a topic and disconnects, and raises
 * events for received messages and for disconnection.
 */
using MQTTnet;

namespace EvriLix.Shared.Contracts.Mqtt;

internal interface IPersistentMqttClient : IAsyncDisposable
{
    event EventHandler<MqttApplicationMessageReceivedEventArgs> MessageReceived;

    event EventHandler<EventArgs> Disconnected;

    Task<MqttClientConnectResult> ConnectAsync(
        Uri uri,
        string clientId,
        string userName,
        string password,
        CancellationToken cancellationToken = default);

    Task DisconnectAsync(CancellationToken cancellationToken = default);

    Task PublishAsync(string topic, object message, CancellationToken cancellationToken = default);
}
