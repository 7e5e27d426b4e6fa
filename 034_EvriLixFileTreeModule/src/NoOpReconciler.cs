/*
 * Reconciliation service in which both TriggerScan overloads do nothing, return an already
 * completed task and ignore any hints they are given.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class NoOpReconciler : IReconciliationServiceV4
{
    public async Task TriggerScan()
    {

    }

    public async Task TriggerScan(ReconcilerHint[] hints)
    {

    }
}
