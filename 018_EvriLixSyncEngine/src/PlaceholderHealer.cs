/*
 * Checks whether a local file placeholder still agrees with the remote node its identity traces
 * to, and repairs it when it does not. HealAsync runs DiagnoseAsync, which traces the identity and
 * returns a HealPlan, then passes that plan to ExecuteAsync; callers can also run the two steps
 * separately and pass a size they already observed. A Reconcile plan queues a reconcile-from-local
 * request for the file. A Recreate plan unmarks the node, deletes the in-sync placeholder and
 * queues a reconcile-from-remote for the node. CanDehydrateAsync separately allows dehydration
 * only when the traced node is alive.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

// Centralized placeholder healing: diagnoses a placeholder against its traced node and either
// dispatches a reconcile from the local file or deletes the placeholder and reconciles from remote.
internal sealed class PlaceholderHealer : IPlaceholderHealer
{
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    /// <summary>
    /// Wrapped in Lazy so the requestor is created only when Value is first read; every dispatch
    /// path reads it through Value.
    /// </summary>
    private readonly Lazy<IOperationRequestor> _operationRequestor;
    private readonly IExceptionHandler<PlaceholderHealer> _exceptionHandler;
    private readonly ILogger<PlaceholderHealer> _logger;

    public PlaceholderHealer(
        IRalveRiaJournalNodeOperations nodeOperations,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,
        ICloudFilterApiV4 cloudFilterApi,
        Lazy<IOperationRequestor> operationRequestor,
        IExceptionHandler<PlaceholderHealer> exceptionHandler,
        ILogger<PlaceholderHealer> logger)
    {
        _nodeOperations = nodeOperations;
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _cloudFilterApi = cloudFilterApi;
        _operationRequestor = operationRequestor;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    /// <summary>
    /// Passes no known size, so DiagnoseAsync opens the placeholder, requires it to be in sync and
    /// reads its size itself.
    /// </summary>
    public async Task<HealOutcome> HealAsync(FileId fileId, FileIdentityV4 identity, CancellationToken ct)
    {
        var plan = await DiagnoseAsync(fileId, identity, knownPlaceholderSize: null, ct).ConfigureAwait(false);
        return await ExecuteAsync(fileId, plan, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins: trace, node marked for another file,
    /// directory node, placeholder state and size, sequence mismatch, then size mismatch. For
    /// example, an identity at sequence 4 against a node at sequence 5 gives Reconcile even if the
    /// sizes differ, while sequence 5 with a local size of 100 against a node size of 120 gives
    /// Recreate.
    /// </summary>
    public async Task<HealPlan> DiagnoseAsync(
        FileId fileId,
        FileIdentityV4 identity,
        long? knownPlaceholderSize,
        CancellationToken ct)
    {
        var traced = await _nodeOperations.TraceNode(identity, ct).Operation().ConfigureAwait(false);

        // Not alive (or unverifiable) ⇒ self-healing does not apply.
        if ((traced.Resolution != TraceResolution.Exact && traced.Resolution != TraceResolution.AliveAfterSequenceChange)
            || traced.Node is not { } node)
        {
            return HealPlan.None;
        }

        var marked = await _nodeOperations.FindMarkedNode(node).ConfigureAwait(false);
        // A marked node whose local file id differs from this file id leads to a reconcile from
        // local for this file rather than a recreate.
        if (marked?.LocalNodeInfo is { } local && local.FileId != fileId)
        {
            return new HealPlan(HealAction.Reconcile, node, $"node {node.NodeId} is marked for a different file ({local.FileId})");
        }

        if (node.NodeType == NodeType.Directory)
        {
            // A directory node cannot be backed by a file placeholder.
            return new HealPlan(HealAction.Recreate, node, $"node {node.NodeId} is a directory but the local placeholder is a file");
        }

        // Reuse the caller's observed size when known; otherwise read it from the placeholder.
        var size = knownPlaceholderSize;
        if (size == null)
        {
            // Opens with zero access and full sharing and without blocking for dehydration, only
            // to read placeholder info and size. When the caller supplies a size, this block and
            // its in-sync check are skipped.
            using var dataHandle = _pathProvider.OpenHandle(fileId, DesiredAccess.Zero, FileShare.Read | FileShare.Write | FileShare.Delete, followsFinalSymlink: true, blockForDehydration: false);
            var basicInfo = _cloudFilterApi.GetBasicPlaceholderInfo(dataHandle);
            // Null info, meaning the item is not a placeholder, also yields HealPlan.None.
            if (basicInfo?.InSyncState != FileInSyncState.InSync)
            {
                // Not an in-sync placeholder ⇒ nothing to heal against this node.
                return HealPlan.None;
            }

            size = _fileOps.GetFileSize(dataHandle);
        }

        // The identity is older than the node: reconcile this file directly.
        if (node.Reference.Sequence != identity.Sequence)
        {
            return new HealPlan(
                HealAction.Reconcile,
                node,
                $"stale sequence {identity.Sequence}, node is at {node.Reference.Sequence}");
        }

        if (size != node.Size)
        {
            return new HealPlan(
                HealAction.Recreate,
                node,
                $"size {size} does not match node size {node.Size} at sequence {node.Reference.Sequence}");
        }

        return HealPlan.None;
    }

    /// <summary>
    /// An Unproven trace throws so the caller cannot dehydrate without verification. An alive node
    /// allows dehydration. Any other resolution logs, queues a reconcile from local and returns
    /// false.
    /// </summary>
    public async Task<bool> CanDehydrateAsync(FileId fileId, FileIdentityV4 identity, CancellationToken ct)
    {
        var traced = await _nodeOperations.TraceNode(identity, ct).Operation().ConfigureAwait(false);
        if (traced.Resolution == TraceResolution.Unproven)
        {
            throw new ConnectionFailureException($"connectivity required to verify node {identity.NodeId} before dehydration");
        }

        if (traced.IsAlive)
        {
            return true;
        }

        _logger.LogInformation(
            "Skipping dehydration of `{FileId}` (node {NodeId}): traced {Resolution}",
            fileId,
            identity.NodeId,
            traced.Resolution);

        _operationRequestor.Value.RequestSpecificOperation(
            new ReconcileFromLocalInput { FileId = fileId, Reason = $"Dehydration skipped: node traced {traced.Resolution}" });

        return false;
    }

    /// <summary>
    /// The null-forgiving Node! relies on DiagnoseAsync always setting a node for Reconcile and
    /// Recreate plans. HealPlan.None and any other action return NotNeeded.
    /// </summary>
    public async Task<HealOutcome> ExecuteAsync(FileId fileId, HealPlan plan, CancellationToken ct)
    {
        switch (plan.Action)
        {
            case HealAction.Reconcile:
                return DispatchReconcileFromLocal(fileId, plan.Node!, plan.Reason);
            case HealAction.Recreate:
                return await RecreateViaReconcileAsync(fileId, plan.Node!, ct, plan.Reason).ConfigureAwait(false);
            default:
                return HealOutcome.NotNeeded;
        }
    }

    /// <summary>
    /// Reports first, then queues the request and returns Dispatched without waiting for the
    /// reconcile to run.
    /// </summary>
    private HealOutcome DispatchReconcileFromLocal(FileId fileId, Node node, string reason)
    {
        Report(reason, fileId, node);

        _operationRequestor.Value.RequestSpecificOperation(
            new ReconcileFromLocalInput { FileId = fileId, Reason = "Hydration heal: " + reason });
        return HealOutcome.Dispatched;
    }

    /// <summary>
    /// Uses two handles. The first resolves the current path from the file id. The second opens
    /// that path with Delete access and only read sharing, so the identity and sync state can be
    /// rechecked before deletion.
    /// </summary>
    private async Task<HealOutcome> RecreateViaReconcileAsync(FileId fileId, Node node, CancellationToken ct, string reason)
    {
        // Resolve the current path of the file id, then open that path for deletion.
        string path;
        using (var metadataHandle = _pathProvider.OpenHandle(fileId, DesiredAccess.Zero, FileShare.Read | FileShare.Write | FileShare.Delete, followsFinalSymlink: true, blockForDehydration: false))
        {
            path = _fileOps.GetFilePathByHandle(metadataHandle).ToString();
        }

        using (var handle = _fileOps.OpenHandle(path, DesiredAccess.Delete, FileShare.Read, false))
        {
            // The path may now point at a different file.
            if (!_fileOps.GetFileId(handle).Equals(fileId))
            {
                _logger.LogWarning("File `{fileId}` changed identity before heal, skipping", fileId);
                return HealOutcome.NotNeeded;
            }

            var basicInfo = _cloudFilterApi.GetBasicPlaceholderInfo(handle);
            // A placeholder that is no longer in sync since diagnosis is left in place and the
            // heal reports NotNeeded.
            if (basicInfo?.InSyncState != FileInSyncState.InSync)
            {
                return HealOutcome.NotNeeded;
            }

            Report(reason, fileId, node);

            // Unmark the node before deleting its placeholder.
            await _nodeOperations.UnmarkNode(node.Reference).ConfigureAwait(false);

            // Deletes through the same handle that passed the identity and in-sync checks.
            _fileOps.Delete(handle);
        }

        // Queued only after the delete handle is disposed; the request carries the node, not the
        // deleted file id.
        _operationRequestor.Value.RequestSpecificOperation(new ReconcileFromRemoteInput { Node = node, Reason = "Hydration heal: " + reason });
        return HealOutcome.Dispatched;
    }

    private void Report(string reason, FileId fileId, Node node)
    {
        var message = $"Healing placeholder `{fileId}` (node {node.NodeId}): {reason}";
        // The warning goes through the exception handler as a PlaceholderHealException carrying
        // the same message that is logged.
        _exceptionHandler.HandleAsWarning(new PlaceholderHealException(message), message);
    }
}
