/*
 * Fallback for items with no matching reconciliation action: Reconcile always throws
 * InvalidOperationException naming the path, so no request is produced and the caller receives the
 * failure.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class ErrorHandler : BaseReconcilerHandler
{
    public ErrorHandler(ReconciledFileInfo info)
        : base(info)
    {
    }

    public override ReconcilerAction Action => ReconcilerAction.Error;

    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        throw new InvalidOperationException("Could not match reconciliation action for file " + path);
    }
}
