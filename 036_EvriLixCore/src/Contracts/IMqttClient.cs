/*
 * Describes an MQTT client that connects using broker details and a user id, publishes objects to
 * topics and raises an event for each incoming message.
 */
using EvriLix.Data.Events;
using EvriLix.Data.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface IMqttClient
    {
        bool IsConnected { get; }

        Task ConnectAsync(MqttBrokerResult brokerInfo, string appUserId, CancellationToken cancellationToken);

        Task DisconnectAsync();

        /// <summary>
        /// Takes an object rather than bytes or text, which leaves serialization to the
        /// implementation.
        /// </summary>
        Task PublishAsync(string topic, object message);

        void SetSubscribeTopics(string[] topics);

        void SetReconnectHandler(Func<Task> reconnectHandler);

        event EventHandler<MqttMessageReceivedEventArgs> MqttMessageReceived;
    }
}
