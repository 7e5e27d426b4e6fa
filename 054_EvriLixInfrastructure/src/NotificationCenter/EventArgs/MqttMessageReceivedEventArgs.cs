/*
 * Carries one received message's topic and payload as strings, fixed at construction. It does not
 * derive from EventArgs.
 */
using System;

namespace EvriLix.Infrastructure.NotificationCenter.EventArgs
{
    public class MqttMessageReceivedEventArgs
    {
        public string Topic { get; }

        public string Payload { get; }

        public MqttMessageReceivedEventArgs(string topic, string payload)
        {
            Topic = topic;
            Payload = payload;
        }
    }
}
