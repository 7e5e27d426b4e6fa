/*
 * Exposes the platform's network status change event as a stream of Unit values, discarding the
 * event's sender argument.
 */
using EvriLix.Shared.Contracts;
using R3;
using Windows.Networking.Connectivity;

namespace EvriLix.Core;

internal sealed class WindowsNetworkStatusNotifier : INetworkStatusNotifier
{
    public Observable<Unit> StatusChanged { get; } = Observable.FromEvent<NetworkStatusChangedEventHandler>(
        h => _ => h(),
        h => NetworkInformation.NetworkStatusChanged += h,
        h => NetworkInformation.NetworkStatusChanged -= h);
}
