using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaEventReceiver
{
    /**
     * Called when node changes are detected for the journal with given id.
     */
    void NodesUpdated(Guid journalId);

    /**
     * Called when access changes are detected for the journal with given id.
     */
    void AccessUpdated(Guid journalId);

    /**
     * Called when we started a cache update either for directory listing cache or thumbnails cache.
     */
    void CacheUpdateStarted(CacheUpdateEvent cacheUpdate);

    /**
     * Called when changes to invitations are detected.
     */
    void InvitationsUpdated();

    /**
     * Called when an error occurs for an unsubscribed operation.
     */
    void BackgroundError(RalveRiaException error);

    /**
     * Unauthorized.
     */
    void Unauthorized();
}
