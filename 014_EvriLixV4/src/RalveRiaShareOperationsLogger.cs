/*
 * Wraps another share-operations implementation and forwards every call to it unchanged, adding an
 * Information log entry before each call that changes state. The two listing calls pass straight
 * through without logging. Each entry is written before delegating, so it appears even when the
 * wrapped call then throws, and no exception is caught here. Node references are logged as journal
 * id and sequence pairs rather than as whole objects.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.V4;

internal class RalveRiaShareOperationsLogger : IRalveRiaShareOperations
{
    private readonly ILogger<RalveRiaShareOperationsLogger> _logger;
    /// <summary>
    /// The decorated implementation; every method's result comes from here and is returned
    /// unchanged.
    /// </summary>
    private readonly IRalveRiaShareOperations _target;
    /// <summary>
    /// Used only to turn a destination name into a hashed path before it reaches the log.
    /// </summary>
    private readonly IPathHashConverter _pathHashConverter;

    public RalveRiaShareOperationsLogger(ILogger<RalveRiaShareOperationsLogger> logger, IRalveRiaShareOperations target, IPathHashConverter pathHashConverter)
    {
        _logger = logger;
        _target = target;
        _pathHashConverter = pathHashConverter;
    }

    /// <summary>
    /// Read-only queries are forwarded without a log entry.
    /// </summary>
    public Task<Invitation[]> ListPendingInvitations()
    {
        return _target.ListPendingInvitations();
    }

    public Task<JournalUser[]> ListUsers(Guid journalId)
    {
        return _target.ListUsers(journalId);
    }

    /// <summary>
    /// Accept and decline log only the invitation id.
    /// </summary>
    public RalveRiaOperation AcceptInvitation(Guid invitationId, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Executing {MethodName} for Invitation {InvitationId}", nameof(AcceptInvitation), invitationId);
        return _target.AcceptInvitation(invitationId, cancellationToken);
    }

    /// <summary>
    /// Logs both references and the identity with the requested permissions, then delegates.
    /// </summary>
    public RalveRiaOperation ChangeAccess(NodeReference mount, NodeReference mountedRoot,
        Guid identityId, Permissions requestedPermissions, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Executing {MethodName} for Mount {MountJournalId}/{MountSequence}, MountedRoot {MountedRootJournalId}/{MountedRootSequence}, Identity {IdentityId} with {Permissions}",
            nameof(ChangeAccess), mount.JournalId, mount.Sequence, mountedRoot.JournalId, mountedRoot.Sequence, identityId, requestedPermissions);
        return _target.ChangeAccess(mount, mountedRoot, identityId, requestedPermissions, cancellationToken);
    }

    public RalveRiaOperation DeclineInvitation(Guid invitationId, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Executing {MethodName} for Invitation {InvitationId}", nameof(DeclineInvitation),
            invitationId);
        return _target.DeclineInvitation(invitationId, cancellationToken);
    }

    public RalveRiaOperation<Node> TransformIntoMount(NodeReference node, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Executing {MethodName} for Node {JournalId}/{Sequence}", nameof(TransformIntoMount), node.JournalId, node.Sequence);
        return _target.TransformIntoMount(node, cancellationToken);
    }

    /// <summary>
    /// Destination fields come through null-conditional access, so a null destination logs empty
    /// journal and parent values with the name shown as &lt;content-only&gt;, and content is
    /// reduced to a HasContent flag.
    /// </summary>
    public RalveRiaOperation<Node> UpdateMountedNode(NodeReference mount, NodeReference mountedRoot,
        NodeDestination? destination, FileContent? content, CancellationToken cancellationToken = default)
    {
        // Log the behavior not the content
        _logger.LogInformation(
            "Executing {MethodName} for Mount {MountJournalId}/{MountSequence}, MountedRoot {MountedRootJournalId}/{MountedRootSequence} to Journal {DestJournalId}, Parent {ParentId}, Name `{Name}`, HasContent={HasContent}",
            nameof(UpdateMountedNode), mount.JournalId, mount.Sequence, mountedRoot.JournalId, mountedRoot.Sequence,
            destination?.JournalId, destination?.ParentId, destination == null ? "<content-only>" : _pathHashConverter.GetHashedPath(destination.Name), content != null);
        return _target.UpdateMountedNode(mount, mountedRoot, destination, content, cancellationToken);
    }
}
