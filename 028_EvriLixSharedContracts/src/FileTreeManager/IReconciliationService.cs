/*
 * Starts a reconciliation scan asynchronously.
 */
namespace EvriLix.Shared.Contracts.FileTreeManager;

public interface IReconciliationService
{
    Task TriggerScan();
}
