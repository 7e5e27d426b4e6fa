/*
 * Handles LockerIgnored, which is chosen for hidden folders or folders whose locker is corrupted,
 * by doing nothing and returning None.
 */
using OneOf;
using OneOf.Types;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class IgnoredLockerHandler : BaseLockerReconcilerHandler
{
    public IgnoredLockerHandler(ReconciledLockerInfo info) : base(info) { }

    public override LockerReconcilerAction Action => LockerReconcilerAction.LockerIgnored;

    public override Task<OneOf<FileOperationRequest, None>> Reconcile(string path)
    {
        return Task.FromResult<OneOf<FileOperationRequest, None>>(new None());
    }
}
