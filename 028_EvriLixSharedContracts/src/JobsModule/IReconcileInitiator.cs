/*
 * Starts reconcile initiation; Disable and Enable switch it off and on.
 */
namespace EvriLix.Shared.Contracts.JobsModule;

public interface IReconcileInitiator
{
    void Start();

    void Disable();

    void Enable();
}
