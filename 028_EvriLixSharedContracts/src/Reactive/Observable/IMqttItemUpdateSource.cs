/*
 * Publishes UpdatedItem values through an R3 observable named by its full namespace.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IMqttItemUpdateSource
{
    R3.Observable<UpdatedItem> UpdatedItemObservable { get; }
}
