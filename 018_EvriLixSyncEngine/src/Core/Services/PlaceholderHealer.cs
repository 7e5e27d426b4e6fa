/*
 * Checks whether a local placeholder disagrees with the journal node its identity traces to, and
 * repairs it. DiagnoseAsync builds a HealPlan: Reconcile when the node is marked for a different
 * file or its sequence has moved on, Recreate when the node is a folder or the sizes differ, and
 * None otherwise. ExecuteAsync carries out the plan. For Reconcile it queues a
 * reconcile-from-local. For Recreate it re-checks the file, unmarks the node, deletes the local
 * file and queues a reconcile-from-remote that rebuilds the item from the node. HealAsync chains
 * the two steps, and each heal is reported as a warning.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Operations.Local;
using static System.IO.FileShare;
using NodeType = EvriLix.Shared.Data.NodeType;
using IFileOperationWrapper = EvriLix.Shared.Contracts.IFileOperationWrapper;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.ISyncRootPathProvider;

namespace EvriLix.SyncEngine.Core.Services;

internal sealed class PlaceholderHealer(
    IRalveRiaJournalNodeOperations nodeOperations,
    ISyncRootPathProvider pathProvider,
    IFileOperationWrapper fileOps,
    ICloudFilterApiV4 cloudFilterApi,
    Lazy<IOperationRequestor> operationRequestor,
    IExceptionHandler<PlaceholderHealer> exceptionHandler,
    IPathHashConverter pathHashConverter,
    ILogger<PlaceholderHealer> logger) : IPlaceholderHealer
{
    public async Task<HealOutcome> HealAsync(
        FileId fileId,
        FileIdentityV4 identity,
        CancellationToken ct)
    {
        // Passes no known size, so DiagnoseAsync opens the file to read its placeholder state and
        // size.
        var plan = await DiagnoseAsync(fileId, identity, null, ct).ConfigureAwait(false);
        return await ExecuteAsync(fileId, plan, ct).ConfigureAwait(false);
    }

    public async Task<HealPlan> DiagnoseAsync(
        FileId fileId,
        FileIdentityV4 identity,
        long? knownPlaceholderSize,
        CancellationToken ct)
    {
        var traced = await nodeOperations.TraceNode(identity, cancellationToken: ct).Operation().ConfigureAwait(false);
        // Only an InPlace or Moved trace with a node can be compared; any other resolution means
        // there is nothing to heal.
        if (traced.Resolution is not (TraceResolution.InPlace or TraceResolution.Moved) || traced.Node is not { } node)
        {
            return HealPlan.None;
        }

        // Also true when the node has no local info.
        if (node.LocalNodeInfo?.FileId != fileId)
        {
            return new HealPlan(
                HealAction.Reconcile,
                node,
                $"node {node.NodeId} is not marked for this file (marked: {node.LocalNodeInfo?.FileId})");
        }

        // Checked before any size comparison, since a folder node's size says nothing about a file
        // placeholder.
        if (node.NodeType == NodeType.Folder)
        {
            return new HealPlan(
                HealAction.Recreate,
                node,
                $"node {node.NodeId} is a directory but the local placeholder is a file");
        }

        long localSize;
        // A size supplied by the caller skips opening the file and the in-sync check; the sequence
        // and size checks still run.
        if (knownPlaceholderSize is { } knownSize)
        {
            localSize = knownSize;
        }
        else
        {
            // Because throwOnError is true, a failure to open the file propagates out of
            // DiagnoseAsync.
            using var handle = pathProvider.OpenHandle(
                fileId,
                DesiredAccess.None,
                Read | Write | Delete,
                backupSemantics: true,
                isAsync: false,
                throwOnError: true);

            var info = cloudFilterApi.GetBasicPlaceholderInfo(handle);
            // Placeholders that are not in sync, or have no placeholder info, are left alone
            // rather than judged by size.
            if (info is not { InSyncState: FileInSyncState.InSync })
            {
                return HealPlan.None;
            }

            localSize = fileOps.GetFileSize(handle);
        }
        // For example, identity sequence 4 against node sequence 5 gives Reconcile, even if the
        // sizes match.
        if (node.Reference.Sequence != identity.Sequence)
        {
            return new HealPlan(
                HealAction.Reconcile,
                node,
                $"stale sequence {identity.Sequence}, node is at {node.Reference.Sequence}");
        }

        // For example, a local size of 0 against a node size of 1024 at the same sequence gives
        // Recreate.
        if (localSize != node.Size)
        {
            return new HealPlan(
                HealAction.Recreate,
                node,
                $"size {localSize} does not match node size {node.Size} at sequence {node.Reference.Sequence}");
        }

        return HealPlan.None;
    }

    public async Task<HealOutcome> ExecuteAsync(FileId fileId, HealPlan plan, CancellationToken ct)
    {
        // Plans built by DiagnoseAsync always carry a node for these two actions.
        return plan.Action switch
        {
            HealAction.Reconcile => DispatchReconcileFromLocal(fileId, plan.Node!, plan.Reason),
            HealAction.Recreate => await RecreateViaReconcileAsync(fileId, plan.Node!, ct, plan.Reason).ConfigureAwait(false),
            _ => HealOutcome.NotNeeded,
        };
    }

    private HealOutcome DispatchReconcileFromLocal(FileId fileId, Node node, string reason)
    {
        Report(reason, fileId, node);
        operationRequestor.Value.RequestSpecificOperation(new ReconcileFromLocalInput
        {
            FileId = fileId,
            Reason = $"Hydration heal: {reason}",
            ParentOperationId = null,
        });
        return HealOutcome.Dispatched;
    }

    private async Task<HealOutcome> RecreateViaReconcileAsync(
        FileId fileId,
        Node node,
        CancellationToken ct,
        string reason)
    {
        string path;
        // Opened by file id with no access, only to resolve the file's current path.
        using (var probe = pathProvider.OpenHandle(
                   fileId,
                   DesiredAccess.None,
                   Read | Write | Delete,
                   backupSemantics: true,
                   isAsync: false,
                   throwOnError: true))
        {
            path = fileOps.GetFilePathByHandle(probe).ToString();
        }

        // Reopened by path with Delete access, sharing only Read, so the handle used for the
        // delete is the one checked below.
        using (var handle = fileOps.OpenHandle(
                   path,
                   DesiredAccess.Delete,
                   Read))
        {
            // The path may now name a different file than when it was resolved, so the id is
            // compared and a mismatch is skipped.
            if (fileOps.GetFileId(handle) != fileId)
            {
                logger.LogWarning("File `{fileId}` changed identity before heal, skipping", fileId);
                return HealOutcome.NotNeeded;
            }

            var info = cloudFilterApi.GetBasicPlaceholderInfo(handle);
            // The in-sync state is checked again, since it can change between diagnosis and
            // execution.
            if (info is not { InSyncState: FileInSyncState.InSync })
            {
                return HealOutcome.NotNeeded;
            }

            Report(reason, fileId, node);
            // The node is unmarked before the file is deleted, while the open handle still holds
            // the file; if UnmarkNode throws, the file stays in place.
            await nodeOperations.UnmarkNode(node.Reference).ConfigureAwait(false);
            fileOps.Delete(handle);
        }

        // FileId is null because the local file is gone. Recurse is set only for folder nodes, so
        // a folder that replaces a file placeholder is rebuilt together with its contents.
        operationRequestor.Value.RequestSpecificOperation(new ReconcileFromRemoteInput
        {
            FileId = null,
            Node = node,
            Recurse = node.NodeType == NodeType.Folder,
            Reason = $"Hydration heal: {reason}",
            ParentOperationId = null,
        });
        return HealOutcome.Dispatched;
    }

    private void Report(string reason, FileId fileId, Node node)
    {
        var message = $"Healing placeholder `{fileId}` (node {node.NodeId}): {reason}";
        // The exception is reported as a warning and not thrown, so healing continues.
        exceptionHandler.HandleAsWarning(new PlaceholderHealException(message), message);
    }
}
