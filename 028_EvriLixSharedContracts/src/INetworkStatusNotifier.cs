/*
 * Signals network status changes as a stream of Unit values carrying no data.
 */
using R3;

namespace EvriLix.Shared.Contracts;

public interface INetworkStatusNotifier
{
    Observable<Unit> StatusChanged { get; }
}
