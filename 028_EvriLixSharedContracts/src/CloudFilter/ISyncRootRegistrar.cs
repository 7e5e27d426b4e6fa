/*
 * Connects, disconnects and updates a sync root; connect and disconnect take a cancellation token.
 */
namespace EvriLix.Shared.Contracts.CloudFilter;

public interface ISyncRootRegistrar
{
    Task Connect(CancellationToken cancellationToken);

    Task Disconnect(CancellationToken cancellationToken);

    Task UpdateSyncRoot();
}
