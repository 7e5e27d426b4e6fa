/*
 * Lists pending invitations and a journal's users as plain async arrays. Accepting or declining
 * invitations, changing access and working with mounts return RalveRiaOperation handles, and
 * TransformIntoMount and UpdateMountedNode each yield a Node.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaShareOperations
{
    Task<Invitation[]> ListPendingInvitations();

    Task<User[]> ListUsers(Guid journalId);

    RalveRiaOperation AcceptInvitation(Guid invitationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Addresses the target by both the mount reference and the mounted root reference, as
    /// UpdateMountedNode also does.
    /// </summary>
    RalveRiaOperation ChangeAccess(
        NodeReference mount,
        NodeReference mountedRoot,
        Guid identityId,
        Permissions requestedPermissions,
        CancellationToken cancellationToken = default
    );

    RalveRiaOperation DeclineInvitation(
        Guid invitationId,
        CancellationToken cancellationToken = default
    );

    RalveRiaOperation<Node> TransformIntoMount(
        NodeReference node,
        CancellationToken cancellationToken = default
    );

    RalveRiaOperation<Node> UpdateMountedNode(
        NodeReference mount,
        NodeReference mountedRoot,
        NodeDestination destination,
        FileContent fileContent,
        CancellationToken cancellationToken = default
    );
}
