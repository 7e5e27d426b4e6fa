using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Provides methods for managing journal access permissions.
/// Handles pending and accepted invitation operations.
/// </summary>
public interface IRalveRiaShareOperations
{
    /// <summary>
    /// Gets the list of currently pending invitations for this device.
    /// </summary>
    Task<Invitation[]> ListPendingInvitations();

    /// <summary>
    /// Gets the list of users (identities) belonging to a journal or journal-based mount.
    /// </summary>
    /// <remarks>
    /// This call does not require journal creds to return the list of users.
    /// </remarks>
    Task<JournalUser[]> ListUsers(Guid journalId);

    /// <summary>
    /// Accepts an invitation; the journal may start being synchronized soon.
    /// </summary>
    /// <param name="invitationId">A unique invitation identifier.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    RalveRiaOperation AcceptInvitation(Guid invitationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Invites users or changes user access to a journal, except for the root one.
    /// </summary>
    /// <param name="mount">The reference to the mount node under a root journal (parent of a mounted one).</param>
    /// <param name="mountedRoot">The reference to the root node in a mounted journal (target of a mounted one).</param>
    /// <param name="identityId">The identifier of a user's identity participating in a sharing session.</param>
    /// <param name="requestedPermissions">The access requested for a user's identity.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    RalveRiaOperation ChangeAccess(
        NodeReference? mount,
        NodeReference? mountedRoot,
        Guid identityId,
        Permissions requestedPermissions,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Discards an invitation; the result will be the same as with the ChangeAccess method without giving access.
    /// </summary>
    /// <param name="invitationId">A unique invitation identifier.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    RalveRiaOperation DeclineInvitation(Guid invitationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Transforms the journal node into a mount node allowing users to be granted access.
    /// </summary>
    RalveRiaOperation<Node> TransformIntoMount(NodeReference node, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update node destination, content and metadata of a mount's journal.
    /// </summary>
    /// <param name="mount">The reference to the mount node under a root journal (parent of a mounted one).</param>
    /// <param name="mountedRoot">The reference to the root node in a mounted journal (target of a mounted one).</param>
    /// <param name="destination">The destination received, specifying the parent children and desired name.</param>
    /// <param name="fileContent">The file specification.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    RalveRiaOperation<Node> UpdateMountedNode(NodeReference mount, NodeReference mountedRoot, NodeDestination destination, FileContent fileContent, CancellationToken cancellationToken = default);
}
