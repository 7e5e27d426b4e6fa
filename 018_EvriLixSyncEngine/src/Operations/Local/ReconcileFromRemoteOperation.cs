/*
 * Builds a reconciliation snapshot from a remote journal node instead of a local file. GetSnapshot
 * logs the node, hands it to the snapshot builder and returns the builder's result unchanged. It
 * logs a warning only when that result is RetryLater.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Decision;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Operations.Local;

internal sealed class ReconcileFromRemoteOperation : ReconcileBaseOperation<ReconcileFromRemoteInput>
{
    public ReconcileFromRemoteOperation(
        IFileOperationWrapper fileOperationWrapper,
        IOperationRequestor requestor,
        IPlaceholderService placeholderService,
        IFileOperationService fileOperationService,
        IRalveRiaJournalNodeOperations nodeOperations,
        ISnapshotBuilder snapshotBuilder,
        ISyncBarrier syncBarrier,
        IDebugDelayService debugDelayService,
        ILogger<ReconcileFromRemoteOperation> logger
    )
        : base(fileOperationWrapper, requestor, placeholderService, fileOperationService, nodeOperations, syncBarrier, debugDelayService, logger)
    {
        _snapshotBuilder = snapshotBuilder;
    }

    protected override async ValueTask<SnapshotResult> GetSnapshot(CancellationToken ct)
    {
        var node = Input.Node;

        // The trace includes the file id the node is marked with, which is null when the node has
        // no local info.
        _logger.LogTrace("Remote entry for node {NodeId} `{NodeName}` in journal {JournalId} [marked={MarkedFileId}]",
            node.NodeId, node.Name, node.Reference.JournalId, node.LocalNodeInfo?.FileId);

        // Unlike the local variant, no handle is opened and no display name is updated; all the
        // work is left to the builder.
        var snapshotResult = await _snapshotBuilder.BuildFromRemoteAsync(node, ct).ConfigureAwait(false);

        // The warning is the only effect, and the RetryLater result itself is returned as is.
        if (snapshotResult is SnapshotResult.RetryLater)
        {
            _logger.LogWarning("Could not build snapshot for remote node {NodeId}, will retry", node.NodeId);
        }

        return snapshotResult;
    }

    private readonly ISnapshotBuilder _snapshotBuilder;
}
