/*
 * Exposes journal sharing actions (listing invitations and users, accepting or declining
 * invitations, changing access, turning a node into a mount and updating a mounted node) by
 * translating between EvriLix data types and ralveria types. The two list calls run at once and
 * return mapped arrays. Each other call returns an operation object right away: its Progress comes
 * from a listener made for that call, and its Operation delegate starts the ralveria transaction
 * only when invoked. Inside every Execute, the listener is attached and the cancellation token is
 * tied to the transaction before the result is awaited.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using ralveria;
using FileContent = EvriLix.Shared.Data.FileContent;
using Invitation = EvriLix.Shared.Data.Invitation;
using Node = EvriLix.Shared.Data.Node;
using NodeDestination = EvriLix.Shared.Data.NodeDestination;
using NodeReference = EvriLix.Shared.Data.NodeReference;
using Permissions = EvriLix.Shared.Data.Permissions;

namespace EvriLix.V4;

/// <summary>
/// Wraps journal sharing calls. Long-running calls return an RalveRiaOperation that carries progress
/// and accepts cancellation, and every call runs under token renewal.
/// </summary>
internal class RalveRiaShareOperations : RalveRiaWrapper, IRalveRiaShareOperations
{
    /// <summary>
    /// Journal context passed to ToNode so nodes returned by ralveria can be converted into EvriLix
    /// Nodes.
    /// </summary>
    private readonly IRalveRiaJournalInfo _journalInfo;

    public RalveRiaShareOperations(ITokenRenewService tokenRenewService, IRalveRiaJournalInfo journalInfo) : base(tokenRenewService)
    {
        _journalInfo = journalInfo;
    }

    public Task<Invitation[]> ListPendingInvitations()
    {
        return WithTokenRefresh(
            async Task<Invitation[]> () =>
            {
                // The result is checked with EnsureSuccess before GetValue is read, and each item
                // is then mapped into a new array.
                var result = await Journal.ListPendingInvitations().ConfigureAwait(false);
                result.EnsureSuccess();
                return result.GetValue().SelectToArray(i => i.ToInvitation());
            }
        );
    }

    public Task<JournalUser[]> ListUsers(Guid journalId)
    {
        return WithTokenRefresh(
            async Task<JournalUser[]> () =>
            {
                // The journal Guid is converted to the ralveria Uuid form before the call.
                var result = await Journal.ListUsers(journalId.ToUuid()).ConfigureAwait(false);
                result.EnsureSuccess();
                return result.GetValue().SelectToArray(u => u.ToUser());
            }
        );
    }

    public RalveRiaOperation AcceptInvitation(Guid invitationId, System.Threading.CancellationToken cancellationToken = default)
    {
        // One listener per returned operation: its Progress is handed out now, and transactions
        // report into it later.
        var progressListener = new RalveRiaProgressWrapper();

        // Nothing runs until the caller invokes Operation; building the RalveRiaOperation only wires
        // up progress and the deferred work.
        async Task Operation()
        {
            async Task Execute()
            {
                // A new transaction is created on each Execute run, so if WithTokenRefresh runs
                // Execute again, a fresh transaction starts instead of a finished one being
                // reused.
                var transaction = Journal.AcceptInvitation(invitationId.ToUuid());
                // Attached before awaiting so progress from the start of the transaction reaches
                // the caller's Progress.
                transaction.AttachProgressListener(progressListener);

                // Disposing this registration when Execute exits means a later cancel no longer
                // touches this transaction; a token that is already cancelled runs
                // transaction.Cancel at once during Register.
                using var _ = cancellationToken.Register(transaction.Cancel);

                var result = await transaction.Result().ConfigureAwait(false);
                result.EnsureSuccess();
            }

            await WithTokenRefresh(Execute).ConfigureAwait(false);
        }

        return new RalveRiaOperation()
        {
            Progress = progressListener.Progress,
            Operation = Operation,
        };
    }

    /// <summary>
    /// All four arguments are converted to their ralveria forms; the identity Guid becomes a Uuid
    /// and the permissions become ralveria permissions.
    /// </summary>
    public RalveRiaOperation ChangeAccess(NodeReference mount, NodeReference mountedRoot, Guid identityId, Permissions requestedPermissions, System.Threading.CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();

        async Task Operation()
        {
            async Task Execute()
            {
                var transaction = Journal.ChangeAccess(mount.ToNlNodeReference(), mountedRoot.ToNlNodeReference(), identityId.ToUuid(), requestedPermissions.ToNlPermissions());
                transaction.AttachProgressListener(progressListener);

                using var _ = cancellationToken.Register(transaction.Cancel);

                var result = await transaction.Result().ConfigureAwait(false);
                result.EnsureSuccess();
            }

            await WithTokenRefresh(Execute).ConfigureAwait(false);
        }

        return new RalveRiaOperation()
        {
            Progress = progressListener.Progress,
            Operation = Operation,
        };
    }

    /// <summary>
    /// Same deferred pattern as AcceptInvitation; nothing is returned besides success or failure.
    /// </summary>
    public RalveRiaOperation DeclineInvitation(Guid invitationId, System.Threading.CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();

        async Task Operation()
        {
            async Task Execute()
            {
                var transaction = Journal.DeclineInvitation(invitationId.ToUuid());
                transaction.AttachProgressListener(progressListener);

                using var _ = cancellationToken.Register(transaction.Cancel);

                var result = await transaction.Result().ConfigureAwait(false);
                result.EnsureSuccess();
            }

            await WithTokenRefresh(Execute).ConfigureAwait(false);
        }

        return new RalveRiaOperation
        {
            Progress = progressListener.Progress,
            Operation = Operation,
        };
    }

    /// <summary>
    /// Unlike the invitation calls, the resulting node is returned, converted with the stored
    /// journal info.
    /// </summary>
    public RalveRiaOperation<Node> TransformIntoMount(NodeReference node, System.Threading.CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();

        async Task<Node> Operation()
        {
            async Task<Node> Execute()
            {
                var transaction = Journal.TransformIntoMount(node.ToNlNodeReference());
                transaction.AttachProgressListener(progressListener);

                using var _ = cancellationToken.Register(transaction.Cancel);

                var result = await transaction.Result().ConfigureAwait(false);
                result.EnsureSuccess();

                return result.GetValue().ToNode(_journalInfo);
            }

            return await WithTokenRefresh(Execute).ConfigureAwait(false);
        }

        return new RalveRiaOperation<Node>
        {
            Progress = progressListener.Progress,
            Operation = Operation,
        };
    }

    /// <summary>
    /// fileContent and destination may be null; each is then passed on as null instead of being
    /// converted.
    /// </summary>
    public RalveRiaOperation<Node> UpdateMountedNode(NodeReference mount, NodeReference mountedRoot, NodeDestination destination, FileContent fileContent, System.Threading.CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();

        async Task<Node> Operation()
        {
            async Task<Node> Execute()
            {
                // Rewinding puts every Execute run back at byte 0, even when an earlier run has
                // already read the stream.
                fileContent?.Content.Seek(0, SeekOrigin.Begin);

                // The reader stays open until Execute returns, which comes after the transaction
                // result is awaited, so the content remains readable for the whole transaction;
                // when there is no content it is null and using skips disposal.
                using var reader = fileContent != null ? new RalveRiaDataReader(fileContent.Content) : null;
                ralveria.FileContent? ralveriaFileContent = null;
                if (fileContent != null)
                {
                    // The thumbnail is passed through unchanged with the reader.
                    ralveriaFileContent = new ralveria.FileContent(reader, fileContent.Thumbnail, null);
                }

                var transaction = Journal.UpdateMountedNode(mount.ToNlNodeReference(), mountedRoot.ToNlNodeReference(), destination?.ToNlNodeDestination(), ralveriaFileContent);
                transaction.AttachProgressListener(progressListener);

                using var _ = cancellationToken.Register(transaction.Cancel);

                var result = await transaction.Result().ConfigureAwait(false);
                result.EnsureSuccess();

                // The node is read only after EnsureSuccess, then mapped with the journal info.
                return result.GetValue().ToNode(_journalInfo);
            }

            return await WithTokenRefresh(Execute).ConfigureAwait(false);
        }

        return new RalveRiaOperation<Node>
        {
            Progress = progressListener.Progress,
            Operation = Operation,
        };
    }
}
