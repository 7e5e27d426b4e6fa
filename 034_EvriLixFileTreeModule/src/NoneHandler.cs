/*
 * Handles items that need no reconciliation by returning an already completed result with no
 * operation requests and no other changes.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class NoneHandler : BaseReconcilerHandler
{
    public NoneHandler(ReconciledFileInfo info) : base(info)
    {
    }

    public override ReconcilerAction Action => ReconcilerAction.None;

    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        return Task.FromResult(new ReconcilerHandlerResult()
        {
            OperationRequests = []
        });
    }
}
