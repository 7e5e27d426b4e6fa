using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Allows to respond to callback-based events received through RalveRia session.
/// </summary>
public interface IRalveRiaEventReceiver
{
    /// <summary>
    /// A notification called when a nodes have been updated in a journal.
    /// </summary>
    /// <param name="journalId">The journal id that has been updated.</param>
    void NodesUpdated(Guid journalId);

    /// <summary>
    /// A notification called when access has been updated in a journal.
    /// </summary>
    /// <param name="journalId">The journal id that has been updated.</param>
    void AccessUpdated(Guid journalId);

    /// <summary>
    /// A notification called when a remote nodes cache is about to start synchronizing.
    /// </summary>
    void CacheUpdateStarted(CacheUpdateEvent cacheUpdate);

    /// <summary>
    /// A notification called when invitations updated.
    /// </summary>
    void InvitationsUpdated();

    /// <summary>
    /// A notification called when a background process cannot be finished, for example syncing remote nodes into local cache.
    /// </summary>
    /// <param name="error">The exception that has been thrown.</param>
    void BackgroundError(RalveRiaException error);

    /// <summary>
    /// A notification called when the current NLK token is no longer valid.
    /// </summary>
    void Unauthorized();
}
