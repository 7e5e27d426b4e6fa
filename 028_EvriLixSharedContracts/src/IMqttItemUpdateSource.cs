/*
 * Exposes a stream of updated items, one item per emission.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IMqttItemUpdateSource
{
    Observable<UpdatedItem> UpdatedItemObservable { get; }
}
