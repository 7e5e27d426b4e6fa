using EvriLix.Shared.Data.Models.Mqtt;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IMqttItemUpdateSource
{
    /// <summary>
    /// Emits updated items received through MQTT notifications.
    /// </summary>
    R3.Observable<UpdatedItem> UpdatedItemObservable { get; }
}
