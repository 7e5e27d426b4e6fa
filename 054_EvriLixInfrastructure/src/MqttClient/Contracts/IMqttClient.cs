/*
 * MQTT connection contract: connect to a broker for an app user, publish objects to topics, raise
 * MqttMessageReceived for incoming messages, and accept subscription topics and a reconnect
 * callback. Implementations are disposable.
 */
using EvriLix.Data.Models;
using EvriLix.Infrastructure.NotificationCenter.EventArgs;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.MqttClient.Contracts
{
    public interface IMqttClient : IDisposable
    {
        event EventHandler<MqttMessageReceivedEventArgs> MqttMessageReceived;

        bool IsConnected { get; }

        Task ConnectAsync(MqttBrokerResult brokerInfo, string appUserId, CancellationToken cancellationToken);

        Task DisconnectAsync();

        Task PublishAsync(string topic, object message);

        void SetSubscribeTopics(string[] topics);

        void SetReconnectHandler(Func<Task> reconnectHandler);
    }
}
