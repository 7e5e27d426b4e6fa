/*
 * Wraps another IRalveRiaJournalNodeOperations and hands every call to it with the same arguments,
 * adding log output around the calls that change nodes, marks or content. Most logged members
 * write an ILogger message and an activity-log record before delegating. GetContentHash is the
 * exception: it logs the result after the awaited call returns. The raw lookups, thumbnails,
 * tracing and ForceRefreshLocalState forward without logging anything. The four dependencies are
 * set once in the constructor and are never reassigned, so the class keeps no state between calls.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.V4;

/// <summary>
/// Decorator over IRalveRiaJournalNodeOperations: every member forwards to _target with its arguments
/// unchanged, and logging happens before the call, so a call that later throws or is cancelled is
/// still logged and recorded.
/// </summary>
internal class RalveRiaJournalNodeOperationsLogger : IRalveRiaJournalNodeOperations
{
    /// <summary>
    /// Receives every call after any logging, and its result or task is what the caller gets back.
    /// </summary>
    private readonly IRalveRiaJournalNodeOperations _target;
    private readonly ILogger<RalveRiaJournalNodeOperationsLogger> _logger;
    /// <summary>
    /// Used only in AddNode and UpdateNode, where the node name goes through GetHashedPath before
    /// it is written into the log message.
    /// </summary>
    private readonly IPathHashConverter _pathHashConverter;
    /// <summary>
    /// Gets one RalveRiaOp record per logged operation, holding the journal id plus whichever of
    /// sequence, parent id or file id that operation supplies.
    /// </summary>
    private readonly IActivityLog _activityLog;

    public RalveRiaJournalNodeOperationsLogger(
        IRalveRiaJournalNodeOperations target,
        ILogger<RalveRiaJournalNodeOperationsLogger> logger,
        IPathHashConverter pathHashConverter,
        IActivityLog activityLog)
    {
        _target = target;
        _logger = logger;
        _pathHashConverter = pathHashConverter;
        _activityLog = activityLog;
    }

    /// <summary>
    /// Logs at Information level and records the journal and parent, then returns the target's
    /// RalveRiaOperation unchanged. Both entries are therefore written when the operation object is
    /// created, whatever its later outcome.
    /// </summary>
    public RalveRiaOperation<Node> AddNode(NodeDestination nodeDestination, FileContent content, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Executing {MethodName} for Journal {JournalId}, Parent {ParentId}, Name `{Name}`",
            nameof(AddNode), nodeDestination.JournalId, nodeDestination.ParentId, _pathHashConverter.GetHashedPath(nodeDestination.Name));
        _activityLog.LogRalveRiaOp(RalveRiaOp.AddNode, nodeDestination.JournalId, parentId: nodeDestination.ParentId);
        return _target.AddNode(nodeDestination, content, cancellationToken);
    }

    public RalveRiaOperation<Node> UpdateNode(NodeReference nodeReference, NodeDestination? nodeDestination, FileContent content, CancellationToken cancellationToken = default)
    {
        // A null nodeDestination is a content-only update. The destination journal and parent are
        // then logged as null and the name as "<content-only>". GetHashedPath is reached only when
        // a destination exists, so Name is never read from null.
        _logger.LogInformation("Executing {MethodName} for Node {JournalId}/{Sequence} to Journal {DestJournalId}, Parent {ParentId}, Name `{Name}`",
            nameof(UpdateNode), nodeReference.JournalId, nodeReference.Sequence,
            nodeDestination?.JournalId, nodeDestination?.ParentId,
            nodeDestination == null ? "<content-only>" : _pathHashConverter.GetHashedPath(nodeDestination.Name));
        // For content-only updates parentId is null, so the record carries just the journal and
        // sequence.
        _activityLog.LogRalveRiaOp(RalveRiaOp.UpdateNode, nodeReference.JournalId, sequence: nodeReference.Sequence, parentId: nodeDestination?.ParentId);
        return _target.UpdateNode(nodeReference, nodeDestination, content, cancellationToken);
    }

    public async Task MarkNode(NodeReference nodeReference, LocalNodeInfo localNodeInfo, string? localName = null)
    {
        // Marking is logged at Debug level rather than Information, and the whole localNodeInfo
        // object is passed as a structured log argument.
        _logger.LogDebug("Executing {MethodName} for Node {JournalId}/{Sequence} with localNodeInfo {localNodeInfo}", nameof(MarkNode), nodeReference.JournalId, nodeReference.Sequence, localNodeInfo);
        _activityLog.LogRalveRiaOp(RalveRiaOp.MarkNode, nodeReference.JournalId, sequence: nodeReference.Sequence, fileId: localNodeInfo.FileId);
        // ConfigureAwait(false) lets the continuation run without the caller's synchronization
        // context, since nothing after the await needs it.
        await _target.MarkNode(nodeReference, localNodeInfo, localName)
            .ConfigureAwait(false);
    }

    public async Task MarkMountedNode(NodeReference mountReference, NodeReference mountedRootReference, LocalNodeInfo localNodeInfo, string? localName = null)
    {
        _logger.LogDebug("Executing {MethodName} for Mount {MountJournalId}/{MountSequence} Root {RootJournalId}/{RootSequence} with localNodeInfo {localNodeInfo}",
            nameof(MarkMountedNode), mountReference.JournalId, mountReference.Sequence, mountedRootReference.JournalId, mountedRootReference.Sequence, localNodeInfo);
        // Recorded under the same RalveRiaOp.MarkNode as a plain mark, keyed by the mount
        // reference. The mounted root reference appears only in the Debug message.
        _activityLog.LogRalveRiaOp(RalveRiaOp.MarkNode, mountReference.JournalId, sequence: mountReference.Sequence, fileId: localNodeInfo.FileId);
        await _target.MarkMountedNode(mountReference, mountedRootReference, localNodeInfo, localName)
            .ConfigureAwait(false);
    }

    public async Task UnmarkNode(NodeReference nodeReference)
    {
        _logger.LogDebug("Executing {MethodName} for Node {JournalId}/{Sequence}", nameof(UnmarkNode), nodeReference.JournalId, nodeReference.Sequence);
        _activityLog.LogRalveRiaOp(RalveRiaOp.UnmarkNode, nodeReference.JournalId, sequence: nodeReference.Sequence);
        await _target.UnmarkNode(nodeReference).ConfigureAwait(false);
    }

    /// <summary>
    /// Forwarded with no log message or activity record.
    /// </summary>
    public async Task ForceRefreshLocalState(CancellationToken cancellationToken = default)
    {
        await _target.ForceRefreshLocalState(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// These lookup and thumbnail members delegate directly and produce no log output.
    /// </summary>
    public RalveRiaOperation<IEnumerable<Task<RalveRiaThumbnail>>> DownloadThumbnails(List<NodeReference> references, CancellationToken cancellationToken = default)
        => _target.DownloadThumbnails(references, cancellationToken);

    public Task<Node[]> ListNodesRaw(Guid journalId, Guid parentId)
        => _target.ListNodesRaw(journalId, parentId);

    public Task<Node> FindNodeRaw(Guid journalId, Guid nodeId)
        => _target.FindNodeRaw(journalId, nodeId);

    public Task<Node[]> FindNodesByNameRaw(Guid journalId, string nodeName, Guid parentId)
        => _target.FindNodesByNameRaw(journalId, nodeName, parentId);

    public Task<Node[]> GetNodeAncestorsRaw(Guid journalId, Guid nodeId)
        => _target.GetNodeAncestorsRaw(journalId, nodeId);

    public RalveRiaOperation DownloadContent(NodeReference nodeReference, Stream stream, CancellationToken cancellationToken = default)
    {
        // The stream goes straight to the target; this wrapper neither reads nor writes it.
        _logger.LogInformation("Executing {MethodName} for Node {JournalId}/{Sequence}", nameof(DownloadContent), nodeReference.JournalId, nodeReference.Sequence);
        _activityLog.LogRalveRiaOp(RalveRiaOp.DownloadContent, nodeReference.JournalId, sequence: nodeReference.Sequence);
        return _target.DownloadContent(nodeReference, stream, cancellationToken);
    }

    public async Task<ContentHash?> GetContentHash(NodeReference nodeReference)
    {
        // Awaited before logging, so if the target throws, nothing is logged for this call.
        var result = await _target.GetContentHash(nodeReference).ConfigureAwait(false);
        // A null result logs "null" for both fields. Otherwise the hash bytes are rendered as
        // uppercase hex, for example bytes 0x0A and 0xFF become "0AFF".
        _logger.LogDebug("GetContentHash for Node {JournalId}/{Sequence} -> hashType={HashType} bytes={Bytes}",
            nodeReference.JournalId, nodeReference.Sequence,
            result?.HashType.ToString() ?? "null",
            result == null ? "null" : Convert.ToHexString(result.Value));

        return result;
    }

	/// <summary>
	/// Marked-node lookups are forwarded without logging, like the other raw reads.
	/// </summary>
	public Task<Node> FindMarkedNodeRaw(Guid journalId, Guid nodeId)
		=> _target.FindMarkedNodeRaw(journalId, nodeId);

	public Task<Node[]> GetNodeMarkedAncestorsRaw(Guid journalId, Guid nodeId)
		=> _target.GetNodeMarkedAncestorsRaw(journalId, nodeId);

    public async Task ResetLocalMarks()
    {
        // Takes no node or journal, so both entries carry only the method name and operation kind.
        _logger.LogInformation("Executing {MethodName}", nameof(ResetLocalMarks));
        _activityLog.LogRalveRiaOp(RalveRiaOp.ResetLocalMarks, Guid.Empty);
        await _target.ResetLocalMarks().ConfigureAwait(false);
    }

    /// <summary>
    /// Trace a node via the underlying core journal. No activity logging.
    /// </summary>
    public RalveRiaOperation<TracedNode> TraceNodeRaw(Guid journalId, Guid nodeId, CancellationToken cancellationToken)
        => _target.TraceNodeRaw(journalId, nodeId, cancellationToken);

    public RalveRiaOperation<Node> RecoverHardDeletedNodes(CancellationToken cancellationToken = default)
    {
        // The two recovery members log at Warning level, which sets them apart from routine
        // Information and Debug entries.
        _logger.LogWarning("Executing {MethodName} (support recovery)", nameof(RecoverHardDeletedNodes));
        _activityLog.LogRalveRiaOp(RalveRiaOp.RecoverHardDeleted, Guid.Empty);
        return _target.RecoverHardDeletedNodes(cancellationToken);
    }

    public RalveRiaOperation<Node> RecoverPreviousVersions(NodeReference node, CancellationToken cancellationToken = default)
    {
        // The whole NodeReference is logged as one structured value, but the activity record keeps
        // only its journal id and no sequence.
        _logger.LogWarning("Executing {MethodName} (support recovery) for {Node}", nameof(RecoverPreviousVersions), node);
        _activityLog.LogRalveRiaOp(RalveRiaOp.RecoverPreviousVersions, node.JournalId);
        return _target.RecoverPreviousVersions(node, cancellationToken);
    }
}
