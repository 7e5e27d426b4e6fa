/*
 * Reconciles a newly found local item by returning one CreateFile request for its path; nothing on
 * disk or in the cloud filter changes here, and ShouldDelete keeps its default.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class NewHandler : BaseReconcilerHandler
{
    public NewHandler(ReconciledFileInfo info)
        : base(info)
    {
    }

    public override ReconcilerAction Action => ReconcilerAction.New;

    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        return Task.FromResult(new ReconcilerHandlerResult
        {
            OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, path)],
        });
    }
}
