/*
 * Decorates another IRalveRiaDeleteOperations. Delete and restore requests are written to the
 * logger and the activity log, then forwarded with the same arguments, including the cancellation
 * token. The returned RalveRiaOperation is the target's own object. Both log records are written
 * when the operation object is requested, not when its Operation is run, so a request that is
 * never executed is still recorded. The listing and storage-size queries are forwarded without
 * logging.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.V4;

public class RalveRiaDeleteOperationsLogger : IRalveRiaDeleteOperations
{
    private readonly ILogger<RalveRiaDeleteOperationsLogger> _logger;
    private readonly IRalveRiaDeleteOperations _target;
    private readonly IActivityLog _activityLog;

    public RalveRiaDeleteOperationsLogger(
        ILogger<RalveRiaDeleteOperationsLogger> logger,
        IRalveRiaDeleteOperations target,
        IActivityLog activityLog)
    {
        _logger = logger;
        _target = target;
        _activityLog = activityLog;
    }

    public RalveRiaOperation DeleteNode(NodeReference nodeReference, DeletionType deletionType, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Executing {MethodName} for Node {JournalId}/{Sequence}, Type {DeletionType}",
            nameof(DeleteNode),
            nodeReference.JournalId,
            nodeReference.Sequence,
            deletionType);

        // The enum is cast to long for the extra field, so a DeletionType whose underlying value
        // is 2 is recorded as 2.
        _activityLog.LogRalveRiaOp(
            RalveRiaOp.DeleteNode,
            nodeReference.JournalId,
            nodeReference.Sequence,
            extra: (long)deletionType);

        return _target.DeleteNode(nodeReference, deletionType, cancellationToken);
    }

    /// <summary>
    /// This is a pure pass-through with no log entry.
    /// </summary>
    public Task<DeletedNode[]> ListSoftDeleteNodes()
    {
        return _target.ListSoftDeleteNodes();
    }

    public Task<long> SoftDeletedNodesStorageSize()
    {
        return _target.SoftDeletedNodesStorageSize();
    }

    public RalveRiaOperation RestoreNode(NodeReference nodeReference, ConflictResolutionStrategy resolutionStrategy, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Executing {MethodName} for Node {JournalId}/{Sequence}, Type {ResolutionStrategy}",
            nameof(RestoreNode),
            nodeReference.JournalId,
            nodeReference.Sequence,
            resolutionStrategy);

        // This mirrors DeleteNode's activity record, storing the conflict strategy's numeric value
        // in extra.
        _activityLog.LogRalveRiaOp(
            RalveRiaOp.RestoreNode,
            nodeReference.JournalId,
            nodeReference.Sequence,
            extra: (long)resolutionStrategy);

        return _target.RestoreNode(nodeReference, resolutionStrategy, cancellationToken);
    }
}
