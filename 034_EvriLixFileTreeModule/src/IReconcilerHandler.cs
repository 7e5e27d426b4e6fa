/*
 * Contract for a handler that reconciles one path against a shared state and reports its action.
 */
namespace EvriLix.FileTreeModule;

internal interface IReconcilerHandler
{
    ReconcilerAction Action { get; }
    Task<ReconcilerHandlerResult> Reconcile(String path, ReconciliationState state);
}
