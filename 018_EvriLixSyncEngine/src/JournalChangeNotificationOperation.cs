/*
 * Turns a change notification for one journal into queued follow-up work. After a debug delay
 * point, it skips the shared root journal and resolves the journal's node. The root journal gets a
 * directory scan of MyFilesDir, and any other journal gets a reconcile of its node from remote.
 * Both follow-ups are queued with this operation as parent.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed class JournalChangeNotificationOperation(
    IRalveRiaJournalNodeOperations nodeOperations,
    IOperationRequestor operationRequestor,
    ISyncRootPathProvider pathProvider,
    ISpecialDirsHandler specialDirsHandler,
    IFileOperationWrapper fileOperationWrapper,
    IRalveRiaJournalInfo journalInfo,
    IDebugDelayService debugDelayService,
    ILogger<JournalChangeNotificationOperation> logger) : Operation<JournalChangeNotificationInput>(logger)
{
    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        _logger.LogTrace("[JOURNAL] Processing journal change notification for `{JournalId}`", Input.JournalId);

        // The delay comes before every check, so a configured delay holds each notification,
        // including skipped ones.
        await debugDelayService.DelayAsync(DebugDelayPoint.EventQueuing, ct).ConfigureAwait(false);
        if (Input.JournalId == journalInfo.SharedRootJournalId)
        {
            return;
        }

        // The journal id is passed as both arguments, the returned operation is invoked at once,
        // and only its Node is kept.
        var node = (await nodeOperations.TraceNodeRaw(Input.JournalId, Input.JournalId, ct).Operation.Invoke().ConfigureAwait(false)).Node;

        // A missing node is logged and the notification dropped, with nothing queued.
        if (node == null)
        {
            _logger.LogWarning("[JOURNAL] Node for journal `{JournalId}` could not be found", Input.JournalId);
            return;
        }

        if (Input.JournalId == journalInfo.RootJournalId || Input.JournalId == journalInfo.SharedRootJournalId)
        {
            var directory = Input.JournalId == journalInfo.RootJournalId
                ? specialDirsHandler.MyFilesDir
                : specialDirsHandler.SharedWithMeDir;

            // The scan input needs the local directory's FileId as well as the traced node.
            var fileId = fileOperationWrapper.GetFileId(directory);

            operationRequestor.RequestSpecificOperation<DirectoryScanInput>(new DirectoryScanInput
            {
                FileId = fileId,
                DirectoryNode = node,
                ParentOperationId = OperationId,
            });

            return;
        }

        operationRequestor.RequestSpecificOperation<ReconcileFromRemoteInput>(new ReconcileFromRemoteInput
        {
            Node = node,
            ParentOperationId = OperationId
        });
    }
}

internal record JournalChangeNotificationInput : OperationInput
{
    public required Guid JournalId;

    public override string ToString() => JournalId.ToString();
}
