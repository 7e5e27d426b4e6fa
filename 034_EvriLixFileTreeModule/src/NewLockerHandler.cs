/*
 * Handles NewLocker, which is chosen for an untagged folder with no matching node or a tagged,
 * not-in-sync folder with no node. It returns a Hydrate request for the path with an empty second
 * path.
 */
using OneOf;
using OneOf.Types;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class NewLockerHandler : BaseLockerReconcilerHandler
{
    public NewLockerHandler(ReconciledLockerInfo info) : base(info) { }

    public override LockerReconcilerAction Action => LockerReconcilerAction.NewLocker;

    public override Task<OneOf<FileOperationRequest, None>> Reconcile(string path)
    {
        return Task.FromResult<OneOf<FileOperationRequest, None>>(
            new FileOperationRequest(FileOperation.Hydrate, path, string.Empty));
    }
}
