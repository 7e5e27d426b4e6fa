/*
 * Pairs a CanHandle check on an MQTT Event with a Handle method that processes that event.
 */
using EvriLix.Shared.Models.Mqtt;

namespace EvriLix.Shared.Contracts.Mqtt;
internal interface IMqttMessageHandler
{
    bool CanHandle(Event message);

    void Handle(Event message);
}
