/*
 * Adds a scan trigger taking reconciler hints to the inherited parameterless one.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IReconciliationServiceV4 : IReconciliationService
{
    Task TriggerScan(ReconcilerHint[] hints);
}
