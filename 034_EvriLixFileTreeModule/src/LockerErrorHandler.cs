/*
 * Handles the Error action, which GetAction returns for a tagged folder that has a node but is
 * neither unchanged nor renamed. Reconciling it throws InvalidOperationException naming the path.
 */
using OneOf;
using OneOf.Types;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class LockerErrorHandler : BaseLockerReconcilerHandler
{
    public LockerErrorHandler(ReconciledLockerInfo info) : base(info) { }

    public override LockerReconcilerAction Action => LockerReconcilerAction.Error;

    public override Task<OneOf<FileOperationRequest, None>> Reconcile(string path)
    {
        throw new InvalidOperationException($"Could not match reconciliation action for locker folder `{path}`");
    }
}
