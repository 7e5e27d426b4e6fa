/*
 * Handles deletion, restoration and inspection of soft-deleted journal nodes. Delete and restore
 * are returned as deferred RalveRiaOperation objects, so no work starts until the caller invokes
 * Operation. Progress for those two is reported through a RalveRiaProgressWrapper created up
 * front. The listing and storage-size queries start when called and return tasks. Every call runs
 * inside the base class's WithTokenRefresh and checks its result with EnsureSuccess before using
 * or discarding it.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.V4;

internal class RalveRiaDeleteOperations : RalveRiaWrapper, IRalveRiaDeleteOperations
{
    private readonly IRalveRiaJournalInfo _journalInfo;

    public RalveRiaDeleteOperations(ITokenRenewService tokenRenewService, IRalveRiaJournalInfo journalInfo)
        : base(tokenRenewService)
    {
        _journalInfo = journalInfo;
    }

    public RalveRiaOperation DeleteNode(NodeReference nodeReference, DeletionType deletionType, CancellationToken cancellationToken = default)
    {
        // The wrapper is created outside the Operation lambda so the same instance is both exposed
        // as Progress and attached to the transaction, letting callers subscribe before the work
        // begins.
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation
        {
            Progress = progressListener.Progress,
            Operation = async () =>
            {
                await WithTokenRefresh(
                    async () =>
                    {
                        using var transaction = ralveria.Journal.DeleteNode(nodeReference.ToNlNodeReference(), deletionType.ToNlDeletionType());
                        transaction.AttachProgressListener(progressListener);

                        // Because using-declarations are disposed in reverse order, this
                        // registration is removed before the transaction is disposed, so a later
                        // cancellation cannot call Cancel on a disposed transaction.
                        using var reg = cancellationToken.Register(() => transaction.Cancel());

                        var operationResult = await transaction.Result().ConfigureAwait(false);
                        // The result carries no value the caller needs; it is only checked, so a
                        // failed deletion surfaces as an exception from the awaited Operation.
                        operationResult.EnsureSuccess();
                    }).ConfigureAwait(false);
            },
        };
    }

    public Task<DeletedNode[]> ListSoftDeleteNodes()
    {
        return WithTokenRefresh(async () =>
        {
            var result = await ralveria.Journal.ListSoftDeletedNodes().ConfigureAwait(false);
            result.EnsureSuccess();

            // GetValue is read only after EnsureSuccess has passed, and each entry is converted
            // with _journalInfo.
            return result.GetValue().SelectToArray(n => n.ToDeletedNode(_journalInfo));
        });
    }

    public Task<long> SoftDeletedNodesStorageSize()
    {
        return WithTokenRefresh(async () =>
        {
            var result = await ralveria.Journal.SoftDeletedNodesStorageSize().ConfigureAwait(false);
            result.EnsureSuccess();

            return result.GetValue();
        });
    }

    public RalveRiaOperation RestoreNode(NodeReference nodeReference, ConflictResolutionStrategy resolutionStrategy, CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation
        {
            Progress = progressListener.Progress,
            Operation = async () =>
            {
                await WithTokenRefresh(
                    async () =>
                    {
                        // This follows the same transaction, progress and cancellation pattern as
                        // DeleteNode, with the conflict strategy in place of the deletion type.
                        using var transaction = ralveria.Journal.RestoreNode(nodeReference.ToNlNodeReference(), resolutionStrategy.ToNlConflictResolutionStrategy());
                        transaction.AttachProgressListener(progressListener);

                        using var reg = cancellationToken.Register(() => transaction.Cancel());

                        var operationResult = await transaction.Result().ConfigureAwait(false);
                        operationResult.EnsureSuccess();
                    }).ConfigureAwait(false);
            },
        };
    }
}
