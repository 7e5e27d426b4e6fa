/*
 * Extends IReconciliationService with a scan triggered by an array of ReconcilerHint values.
 */
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.V4;

public interface IReconciliationServiceV4 : IReconciliationService
{
    Task TriggerScan(ReconcilerHint[] hints);
}
