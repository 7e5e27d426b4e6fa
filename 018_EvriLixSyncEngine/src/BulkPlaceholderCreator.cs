using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Shell;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Operations.Local;

namespace EvriLix.SyncEngine;

/// <summary>
/// Creates placeholders for many new nodes under one parent directory in a single CfCreatePlaceholders call
/// per 10 000-node chunk. Per-node results are matched to their node by position (V4 responses keep the
/// request order); collisions with an existing item go to reconciliation, failed items are skipped.
/// </summary>
internal class BulkPlaceholderCreator(
    ICloudFilterApiV4 cloudFilterApi,
    IRalveRiaJournalNodeOperations nodeOperations,
    ISyncRootPathProvider pathProvider,
    IFileOperationWrapper fileOperationWrapper,
    IJournalFileIdLookup journalFileIdLookup,
    IJournalPermissionCache permissionCache,
    IOperationRequestor requestor,
    IPathHashConverter pathHashConverter,
    IViewOnlyAcl viewOnlyAcl,
    ILogger<BulkPlaceholderCreator> logger)
{
    /// <summary>
    /// Upper bound on nodes passed to one CfCreatePlaceholders call; 25 000 new nodes become three
    /// calls of 10 000, 10 000 and 5 000.
    /// </summary>
    private const int CreateChunkSize = 10000;

    /// <summary>
    /// Tries to pair a matched journal entry with its node from the creation-time journal enumeration.
    /// </summary>
    private static bool TryMatchJournalEntry(IEnumerator<(Usn Usn, FileId FileId)>? enumerator,
        Usn targetUsn, out FileId fileId)
    {
        // The enumerator is shared across all results of a chunk and only moves forward, so
        // results must be matched in ascending USN order; an entry passed over here cannot be
        // found by a later call.
        while (enumerator is not null && enumerator.MoveNext())
            if (enumerator.Current.Usn == targetUsn)
            {
                fileId = enumerator.Current.FileId;
                return true;
            }
            else if (enumerator.Current.Usn > targetUsn)
            {
                // Entries come in USN order, so once a larger USN shows up the target is absent;
                // that larger entry is consumed and lost to the next match.
                break;
            }

        // A null enumerator or an exhausted one also lands here, and the caller then falls back to
        // a lookup by path.
        fileId = default;
        return false;
    }

    /// <summary>
    /// Creates placeholders and marks for all new (unmarked) nodes among <paramref name="allNodes"/>.
    /// Already-marked nodes are reconciled instead of recreated, nodes held by an in-flight operation are
    /// left to that operation.
    /// </summary>
    /// <param name="allNodes">Nodes of one parent directory, including already-marked siblings.</param>
    /// <param name="parentPath">Sync-root path of the parent directory.</param>
    /// <param name="parentOperationId">Operation that creates the parent; the reconciliations wait for it.</param>
    /// <param name="ct">Cancellation token.</param>
    public async Task CreateForNewNodes(Node[] allNodes, LocalPath parentPath,
        Guid parentOperationId, CancellationToken ct)
    {
        var candidates = new List<Node>(allNodes.Length);
        foreach (var node in allNodes)
        {
            ct.ThrowIfCancellationRequested();
            // A node without local info may still have a mark recorded elsewhere, so the journal
            // is asked before the node is treated as new.
            var markedNode = node.LocalNodeInfo is not null
                ? node
                : await nodeOperations.FindMarkedNode(node).ConfigureAwait(false);

            if (markedNode?.LocalNodeInfo is { } localInfo)
            {
                // Already marked — hand it to reconciliation instead of recreating it.
                using var handle = pathProvider.OpenHandle(localInfo.FileId, DesiredAccess.FileReadAttributes,
                    FileShare.Read | FileShare.Write | FileShare.Delete);
                // An invalid handle means the marked file id no longer resolves, so the node falls
                // through and is treated as unmarked.
                if (!handle.IsInvalid)
                {
                    logger.LogDebug("Node `{Name}` ({NodeId}) already marked at {FileId}, dispatching reconciliation",
                        pathHashConverter.GetHashedPath(node.Name), node.NodeId, localInfo.FileId);
                    requestor.RequestSpecificOperation(new ReconcileFromRemoteInput
                    {
                        Node = node,
                        Recurse = false,
                        Reason = "BulkPlaceholderCreator already-marked"
                    }, parentOperationId);
                    continue;
                }

                logger.LogWarning("Marked node `{Name}` ({NodeId}) points to missing file {FileId}, treating as unmarked",
                    pathHashConverter.GetHashedPath(node.Name), node.NodeId, localInfo.FileId);
            }

            // An in-flight operation still holds this node; leave the placeholder to it.
            if (requestor.TryDeferToNodeHolder(new RemoteNodeKey(node.Reference.JournalId, node.NodeId)))
            {
                logger.LogDebug("Node `{Name}` ({NodeId}) is held by an in-flight operation, leaving the placeholder to it",
                    pathHashConverter.GetHashedPath(node.Name), node.NodeId);
                continue;
            }

            candidates.Add(node);
        }

        // An empty array returns before the parent's file id or any permissions are fetched.
        var unmarkedNodes = candidates.ToArray();
        if (unmarkedNodes.Length == 0)
        {
            logger.LogDebug("No unmarked nodes to create placeholders for");
            return;
        }

        // Place under a collision-safe name: a redelivered, still-unmarked node may already
        // occupy the original name. The reply is matched positionally, so the original name
        // is restored on the mark and the placed name becomes the node's alias.
        Dictionary<int, string>? plannedNames = null;
        for (var i = 0; i < unmarkedNodes.Length; i++)
        {
            var planned = LocalName.ForNewReplica(unmarkedNodes[i]);
            // Only renamed slots are recorded, keyed by index in unmarkedNodes, so the later
            // lookup uses offset + i to cover chunks after the first.
            if (!string.Equals(planned, unmarkedNodes[i].Name, StringComparison.Ordinal))
            {
                (plannedNames ??= [])[i] = unmarkedNodes[i].Name;
                unmarkedNodes[i] = unmarkedNodes[i] with { Name = planned };
            }
        }

        // File ids of the new placeholders come from one journal enumeration of the parent's
        // creations, matched by USN; a miss falls back to a lookup by path.
        var parentFileId = fileOperationWrapper.GetFileId(parentPath);

        // Resolve the view-only state once per distinct owning journal among the new nodes; view-only
        // placeholders get the deny ACL and a shell notification as they are created below.
        var viewOnlyByJournal = new Dictionary<Guid, bool>();
        // ToHashSet queries each owning journal once, however many nodes share it; the same
        // expression at line 189 must give a key present here.
        foreach (var journalId in unmarkedNodes.Select(n => n.MountedRoot?.JournalId ?? n.Reference.JournalId).ToHashSet())
            viewOnlyByJournal[journalId] = (await permissionCache.GetPermissionsAsync(journalId).ConfigureAwait(false))
                                           == Permissions.Viewer;

        var processingStopwatch = Stopwatch.StartNew();
        var markingStopwatch = new Stopwatch();
        var cfApiTime = TimeSpan.Zero;
        var created = 0;
        var fallbacks = 0;
        for (var offset = 0; offset < unmarkedNodes.Length; offset += CreateChunkSize)
        {
            ct.ThrowIfCancellationRequested();
            // The range end is clamped so the last chunk holds only the remainder.
            var chunk = unmarkedNodes[offset..Math.Min(offset + CreateChunkSize, unmarkedNodes.Length)];
            var cfApiStopwatch = Stopwatch.StartNew();
            var results = cloudFilterApi.CreatePlaceholdersV4(chunk, parentPath);
            cfApiTime += cfApiStopwatch.Elapsed;

            // The first successful result's USN is the starting point for the journal enumeration;
            // when every result failed no enumeration is opened and every later match misses.
            var afterUsn = results.FirstOrDefault(r => r.Exception is null)?.Usn;
            using var createdLookup = afterUsn.HasValue
                ? journalFileIdLookup.GetCreatedFileIds(afterUsn.Value, parentFileId).GetEnumerator()
                : null;

            for (var i = 0; i < results.Length; i++)
            {
                var result = results[i];
                // CfCreatePlaceholders reports the name the placeholder was actually created with:
                // restore the node's original name, matching the positional result by its slot in the
                // array (the collision planning above renames entries, never reorders).
                var node = plannedNames is not null
                           && plannedNames.TryGetValue(offset + i, out var plannedName)
                    ? result.Node with { Name = plannedName }
                    : result.Node;

                // An item of this name already exists in the folder: reconciliation sorts it out.
                if (result.Exception is COMException comException
                    && comException.IsWin32Error(WIN32_ERROR.ERROR_ALREADY_EXISTS))
                {
                    // The log uses the placed node id only; the reconciliation gets the node with
                    // its original name restored.
                    logger.LogWarning("Bulk placeholder for {NodeId} collides with existing item, dispatching reconciliation", result.Node.NodeId);
                    requestor.RequestSpecificOperation(new ReconcileFromRemoteInput
                    {
                        Node = node,
                        Recurse = false,
                        Reason = "Bulk placeholder collision"
                    }, parentOperationId);
                    continue;
                }

                if (result.Exception is not null)
                {
                    logger.LogInformation(result.Exception, "Bulk placeholder for {NodeId} failed, skipping", result.Node.NodeId);
                    continue;
                }

                // The path uses the placed name, since that is the name on disk.
                var path = parentPath.Combine(result.Node.Name);
                var journalId = result.Node.MountedRoot?.JournalId ?? result.Node.Reference.JournalId;
                // The indexer throws if the journal id was missing from the set built above; both
                // places must derive it the same way.
                if (viewOnlyByJournal[journalId])
                {
                    viewOnlyAcl.ApplyDeny(path, result.Node.NodeType == NodeType.Directory, denied: true);
                    ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_UPDATEITEM, path, null);
                }

                // Take the file id from the journal enumeration, else look it up by path.
                FileId fileId;
                // A miss adds to fallbacks, which the summary log reports.
                if (!TryMatchJournalEntry(createdLookup, result.Usn, out fileId))
                {
                    fileId = fileOperationWrapper.GetFileId(path);
                    fallbacks++;
                }
                var nodeInfo = new LocalNodeInfo { FileId = fileId };

                // A collision-named placeholder keeps its placed name as the alias on the mark.
                var alias = plannedNames is not null
                            && plannedNames.TryGetValue(offset + i, out var originalName)
                    ? result.Node.Name
                    : null;

                // The marking stopwatch only accumulates the time spent in MarkNode, so it can be
                // subtracted from the total for the processing figure.
                markingStopwatch.Start();
                await nodeOperations.MarkNode(node, nodeInfo, alias).ConfigureAwait(false);
                markingStopwatch.Stop();

                // Directory placeholders are handed to reconciliation once marked.
                if (result.Node.NodeType == NodeType.Directory)
                {
                    // Only directories get a reconciliation after marking, so their children are
                    // handled by that operation.
                    requestor.RequestSpecificOperation(new ReconcileFromRemoteInput
                    {
                        Node = node,
                        Recurse = true,
                        Reason = "BulkPlaceholderCreator directory placeholder created"
                    }, parentOperationId);
                }

                // Counts only placeholders that were marked; collisions and failures are left out
                // of the created count.
                created++;
            }
        }

        processingStopwatch.Stop();
        logger.LogInformation(
            "Bulk placeholders: created {Created}/{Total}, cfapi: {CfTime:c}, processing: {ProcTime:c}, marking: {MarkTime:c}, journal fallbacks: {Fallbacks}",
            created, unmarkedNodes.Length, cfApiTime,
            processingStopwatch.Elapsed - markingStopwatch.Elapsed - cfApiTime, markingStopwatch.Elapsed,
            fallbacks);
    }
}
