using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Provides methods for managing share links in a journal.
/// </summary>
public interface IRalveRiaShareLinkOperations
{
    /// <summary>
    /// Creates a new share link for the corresponding nlfs journal node.
    /// </summary>
    RalveRiaOperation<ShareLinkCreationResult> Create(Guid journal, ShareLinkSpec spec, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the share link info for the share link id.
    /// </summary>
    RalveRiaOperation<ShareLinkInfo> GetInfo(Guid shareLinkId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the protection type for the share link id.
    /// </summary>
    RalveRiaOperation<Protection> GetProtection(Guid shareLinkId, CancellationToken cancellationToken);

    /// <summary>
    /// Revokes the share link for the share link id.
    /// </summary>
    RalveRiaOperation Revoke(Guid shareLinkId, CancellationToken cancellationToken);

    /// <summary>
    /// Updates the share link for the share link id.
    /// </summary>
    RalveRiaOperation Update(Guid journal, ShareLinkSpec spec, CancellationToken cancellationToken);
}
