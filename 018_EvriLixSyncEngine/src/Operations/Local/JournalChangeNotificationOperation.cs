/*
 * Reacts to a change notification for a journal by tracing the journal's node and requesting
 * follow-up work through the operation requestor. For the root journal that work is a scan of the
 * local root folder; for any other journal it is a recursive reconcile from remote. The shared
 * root journal is ignored, and a journal whose node cannot be traced only produces a warning.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.Shared.Contracts.SyncEngine;

namespace EvriLix.SyncEngine.Operations.Local;

internal sealed class JournalChangeNotificationOperation : Operation<JournalChangeNotificationInput>
{
    private readonly IRalveRiaJournalNodeOperations nodeOperations;
    private readonly IOperationRequestor operationRequestor;
    private readonly ISyncRootPathProvider pathProvider;
    private readonly ISpecialDirsHandler specialDirsHandler;
    private readonly IFileOperationWrapper fileOperationWrapper;
    private readonly IRalveRiaJournalInfo journalInfo;
    private readonly IDebugDelayService debugDelayService;

    public JournalChangeNotificationOperation(
        IRalveRiaJournalNodeOperations nodeOperations,
        IOperationRequestor operationRequestor,
        ISyncRootPathProvider pathProvider,
        ISpecialDirsHandler specialDirsHandler,
        IFileOperationWrapper fileOperationWrapper,
        IRalveRiaJournalInfo journalInfo,
        IDebugDelayService debugDelayService,
        ILogger<JournalChangeNotificationOperation> logger)
        : base(logger)
    {
        this.nodeOperations = nodeOperations;
        this.operationRequestor = operationRequestor;
        this.pathProvider = pathProvider;
        this.specialDirsHandler = specialDirsHandler;
        this.fileOperationWrapper = fileOperationWrapper;
        this.journalInfo = journalInfo;
        this.debugDelayService = debugDelayService;
    }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        this._logger.LogTrace("[JOURNAL] Processing journal change notification for `{JournalId}`", this.Input.JournalId);

        // The debug delay runs before any check, so it also applies to notifications that are
        // skipped right after.
        await this.debugDelayService.DelayAsync(DebugDelayPoint.BeforeProcessChange, ct).ConfigureAwait(false);

        if (this.Input.JournalId == this.journalInfo.SharedRootJournalId)
        {
            return;
        }

        // Operation() awaits the trace and only its Node is used; null means no node was found for
        // this journal.
        Node? nl3Node = (await this.nodeOperations.TraceNodeRaw(this.Input.JournalId, this.Input.JournalId, ct).Operation().ConfigureAwait(false)).Node;
        if (nl3Node == null)
        {
            this._logger.LogWarning("[JOURNAL] Node for journal `{JournalId}` could not be found", this.Input.JournalId);
            return;
        }

        // A root journal is mapped to its local folder's file id and rescanned as a directory,
        // with the traced node as the remote side.
        if (this.Input.JournalId == this.journalInfo.RootJournalId || this.Input.JournalId == this.journalInfo.SharedRootJournalId)
        {
            string rootDir = this.Input.JournalId == this.journalInfo.RootJournalId ? this.specialDirsHandler.MyFilesDir : this.specialDirsHandler.SharedWithMeDir;
            FileId rootFileId = this.fileOperationWrapper.GetFileId(rootDir);

            // The request call is not awaited here; ParentOperationId links the new operation to
            // this one.
            this
                .operationRequestor
                .RequestSpecificOperation<DirectoryScanInput>(new DirectoryScanInput
                {
                    FileId = rootFileId,
                    DirectoryNode = nl3Node,
                    ParentOperationId = this.OperationId,
                });

            return;
        }

        // Every other journal is reconciled from its traced node with Recurse set to true.
        this
            .operationRequestor
            .RequestSpecificOperation<ReconcileFromRemoteInput>(new ReconcileFromRemoteInput
            {
                Node = nl3Node,
                ParentOperationId = this.OperationId,
                Recurse = true,
            });
    }
}

/// <summary>
/// Carries only the journal id, which ToString also reports.
/// </summary>
internal record JournalChangeNotificationInput : OperationInput
{
    public required Guid JournalId;

    public override string ToString()
    {
        return this.JournalId.ToString();
    }
}
