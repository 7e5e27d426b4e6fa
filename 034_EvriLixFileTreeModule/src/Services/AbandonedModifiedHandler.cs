/*
 * Handles the abandoned-modified case by requesting a placeholder at the same path, without
 * touching the disk.
 */
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Services;

internal class AbandonedModifiedHandler : BaseReconcilerHandler
{
    public AbandonedModifiedHandler(ReconciledFileInfo info)
        : base(info) { }

    public override ReconcilerAction Action => ReconcilerAction.AbandonedModified;

    /// <summary>
    /// Completes synchronously, ignores the reconciliation state and always returns exactly one
    /// request.
    /// </summary>
    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState) =>
        Task.FromResult(new ReconcilerHandlerResult
        {
            OperationRequests = new[]
            {
                new FileOperationRequest(FileOperation.CreatePlaceholder, path),
            },
        });
}
