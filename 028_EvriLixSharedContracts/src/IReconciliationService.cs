using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Implemented by IReconciliationServiceV4, which adds a hinted overload.
/// </summary>
public interface IReconciliationService
{
    /// <summary>
    /// Starts a reconciliation for all vaults in a sync root.
    /// </summary>
    Task TriggerScan();
}
