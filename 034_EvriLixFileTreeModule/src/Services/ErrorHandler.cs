/*
 * Handler for the error action, which has no resolution and fails on every reconcile.
 */
using EvriLix.FileTreeModule.Models;

namespace EvriLix.FileTreeModule.Services;

internal class ErrorHandler : BaseReconcilerHandler
{
    public ErrorHandler(ReconciledFileInfo info)
        : base(info) { }

    public override ReconcilerAction Action => ReconcilerAction.Error;

    /// <summary>
    /// Throws at call time instead of returning a faulted task.
    /// </summary>
    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState) =>
        throw new InvalidOperationException($"Could not match reconciliation action for file {path}");
}
