/*
 * Declares Start, plus Disable and Enable toggles, for initiating reconciliation.
 */
namespace EvriLix.Shared.Contracts;

public interface IReconcileInitiator
{
    void Start();

    void Disable();

    void Enable();
}
