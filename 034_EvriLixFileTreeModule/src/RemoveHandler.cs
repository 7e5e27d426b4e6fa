/*
 * Handles items to be removed by performing no file operation itself and returning a result with
 * ShouldDelete set and no operation requests.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class RemoveHandler : BaseReconcilerHandler
{
    public RemoveHandler(ReconciledFileInfo info) : base(info)
    {
    }

    public override ReconcilerAction Action => ReconcilerAction.Remove;

    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        return Task.FromResult(new ReconcilerHandlerResult
        {
            OperationRequests = [],
            ShouldDelete = true
        });
    }
}
