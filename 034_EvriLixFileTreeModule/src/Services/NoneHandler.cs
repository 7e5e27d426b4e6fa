/*
 * Supplies the handler for the None action: it passes the file info to the base handler and
 * completes at once with a result whose operation request list is empty.
 */
using System.Threading.Tasks;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Services;

internal class NoneHandler(ReconciledFileInfo info) : BaseReconcilerHandler(info)
{
    public override ReconcilerAction Action => ReconcilerAction.None;

    /// <inheritdoc />
    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // This handler does nothing, just returns a result without operation requests
        return Task.FromResult(
            new ReconcilerHandlerResult
            {
                OperationRequests = []
            }
        );
    }
}
