/*
 * Contract for MQTT event handlers: CanHandle tests an Event, Handle processes it.
 */
using EvriLix.Shared.Models.Mqtt;

namespace EvriLix.Shared.Contracts;

internal interface IMqttMessageHandler
{
    void Handle(Event message);
    bool CanHandle(Event message);
}
