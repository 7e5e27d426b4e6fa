/*
 * Answers the Remove reconciler action with a result that asks for no file operations and sets
 * ShouldDelete.
 */
using System.Threading.Tasks;
using EvriLix.FileTreeModule.Contracts;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;

namespace EvriLix.FileTreeModule.Services;

internal class RemoveHandler : BaseReconcilerHandler
{
    public RemoveHandler(ReconciledFileInfo info) : base(info)
    {
    }

    public override ReconcilerAction Action => ReconcilerAction.Remove;

    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // Neither the path nor the reconciliation state is read, so every call returns the same
        // result: an empty request list with ShouldDelete true.
        var result = new ReconcilerHandlerResult()
        {
            OperationRequests = new FileOperationRequest[]{ },
            ShouldDelete = true
        };
        return Task.FromResult(result);
    }
}
