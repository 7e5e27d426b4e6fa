/*
 * Walks the subtree below a node depth-first with an explicit stack, listing the direct children
 * of each folder from the journal. Every child is counted, and each child with a local file id is
 * probed against the sync root drive. The first blocking probe, failed probe or failed listing
 * ends the walk with Blocked or Retry. Only a walk that empties the stack returns Safe. The drive
 * handle is opened once and released however the walk ends.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

// Walks a deleted item's subtree: lists every journal record under it and
// probes each against its kept replica.
internal sealed class DeleteSubtreeWalk : IDeleteSubtreeWalk {
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly IEscapeeProbe _probe;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ILogger<DeleteSubtreeWalk> _logger;

    public DeleteSubtreeWalk(
        IRalveRiaJournalNodeOperations nodeOperations,
        IEscapeeProbe probe,
        ISyncRootPathProvider pathProvider,
        ILogger<DeleteSubtreeWalk> logger)
    {
        _nodeOperations = nodeOperations;
        _probe = probe;
        _pathProvider = pathProvider;
        _logger = logger;
    }

    /// <summary>
    /// Only the root's descendants are probed and counted; the root itself is neither. A root that
    /// is not a folder is never pushed, so it yields Safe with zero nodes enumerated.
    /// </summary>
    public async Task<DeleteWalkVerdict> Walk(Node root, CancellationToken ct) {
        // Holds folders still to list; the last folder pushed is listed first, so the walk goes
        // deep before wide.
        var toList = new Stack<Node>();
        if (HasChildrenToList(root)) {
            toList.Push(root);
        }

        int enumerated = 0;
        // One drive handle serves every probe in this walk; the finally block disposes it on every
        // exit, including early returns and cancellation.
        var driveHandle = _pathProvider.GetSyncRootDriveHandle();
        try {
            while (toList.Count > 0) {
                // Cancellation exits through the thrown exception.
                ct.ThrowIfCancellationRequested();

                var directory = toList.Pop();
                Node[] children;
                try {
                    // The folders in each listing are pushed below, so listing continues level by
                    // level until no folder remains.
                    children = await _nodeOperations.ListNodes(directory).ConfigureAwait(false);
                }
                // A transient journal error must not strand blocking
                // children it can't see: don't assume none, and don't
                // assume settled — make no claim and retry the whole
                // record.
                catch (Exception e) when (e is not OperationCanceledException) {
                    _logger.LogInformation(e, "Could not list node {NodeId} for the delete walk; retrying later", directory.NodeId);
                    return new DeleteWalkVerdict {
                        Decision = DeleteWalkDecision.Retry,
                        Reason = $"could not list node {directory.NodeId}",
                        NodesEnumerated = enumerated
                    };
                }
                foreach (var child in children) {
                    // Counted before probing, so a Blocked or Retry verdict includes the child
                    // that caused it. For example, a root holding file A and folder B, with B
                    // holding C, ends with 3.
                    enumerated++;
                    // A child without local info, or with the default id, has no replica to probe,
                    // but it is still walked if it is a folder.
                    if (child.LocalNodeInfo is { } localInfo && localInfo.FileId != FileId.Default) {
                        // Outcomes other than Blocker and Retry fall through the switch, and the
                        // walk goes on.
                        switch (_probe.Probe(driveHandle, localInfo.FileId)) {
                            case EscapeeProbeOutcome.Blocker: {
                                _logger.LogInformation(
                                    "Delete walk blocked: node {NodeId} is marked to `{FileId}`, which is still in the sync root with a change pending",
                                    child.NodeId,
                                    localInfo.FileId);
                                return new DeleteWalkVerdict {
                                    Decision = DeleteWalkDecision.Blocked,
                                    Reason = "a replica the user kept sits under this node with a change pending",
                                    BlockingFileId = localInfo.FileId,
                                    NodesEnumerated = enumerated
                                };
                            }
                            case EscapeeProbeOutcome.Retry: {
                                return new DeleteWalkVerdict {
                                    Decision = DeleteWalkDecision.Retry,
                                    Reason = $"probe failed for the replica of node {child.NodeId}",
                                    NodesEnumerated = enumerated
                                };
                            }
                        }
                    }

                    // Folders are queued even after a clean probe, so items kept deeper down are
                    // still reached.
                    if (HasChildrenToList(child)) {
                        toList.Push(child);
                    }
                }
            }

            return new DeleteWalkVerdict {
                Decision = DeleteWalkDecision.Safe,
                Reason = "replica gone, nothing kept underneath",
                NodesEnumerated = enumerated
            };
        }
        finally {
            // The conditional call allows for a drive handle that was never obtained.
            driveHandle?.Dispose();
        }
    }

    /// <summary>
    /// Only folders are listed; every other node type is counted and probed as a leaf.
    /// </summary>
    private static bool HasChildrenToList(Node node) {
        return node.NodeType == NodeType.Folder;
    }
}

/// <summary>The verdict of <see cref="IDeleteSubtreeWalk.Walk"/>.</summary>
internal readonly record struct DeleteWalkVerdict {
    public required DeleteWalkDecision Decision { get; init; }
    public required string Reason { get; init; }

    /// <summary>
    /// Set when <see cref="Decision"/> is <see cref="DeleteWalkDecision.Blocked"/>.
    /// </summary>
    public FileId BlockingFileId { get; init; }

    /// <summary>Nodes inspected during the walk.</summary>
    public int NodesEnumerated { get; init; }
}
