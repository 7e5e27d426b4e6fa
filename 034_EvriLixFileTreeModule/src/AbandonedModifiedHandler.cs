/*
 * Reconciles an item in the AbandonedModified state without touching the disk or the cloud filter:
 * it returns one CreateFile request for the same path and leaves every other result field at its
 * default.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class AbandonedModifiedHandler : BaseReconcilerHandler
{
    public AbandonedModifiedHandler(ReconciledFileInfo info)
        : base(info)
    {
    }

    public override ReconcilerAction Action => ReconcilerAction.AbandonedModified;

    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        return Task.FromResult(new ReconcilerHandlerResult
        {
            OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, path)],
        });
    }
}
