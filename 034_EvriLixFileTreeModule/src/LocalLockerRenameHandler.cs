/*
 * Handles LockerLocalRename, which is chosen for a tagged, not-in-sync folder whose node's tree
 * path differs from its local path. It returns a Rename request built from the current path and
 * the node's mapped local path, and touches no disk itself.
 */
using OneOf.Types;
using OneOf;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts;

namespace EvriLix.FileTreeModule;

internal class LocalLockerRenameHandler : BaseLockerReconcilerHandler
{
    private readonly ISyncRootPathProvider _pathProvider;

    public LocalLockerRenameHandler(ReconciledLockerInfo info,
        ISyncRootPathProvider pathProvider) : base(info)
    {
        _pathProvider = pathProvider;
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.LockerLocalRename;

    public override Task<OneOf<FileOperationRequest, None>> Reconcile(string path)
    {
        // Node is set here because this action is only chosen when HasNode is true.
        return Task.FromResult<OneOf<FileOperationRequest, None>>(
            new FileOperationRequest(FileOperation.Rename, path, _pathProvider.FromTreePath(Node.Path).ToString()));
    }
}
