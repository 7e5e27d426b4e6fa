/*
 * Handles a locally renamed locker by leaving the work to the caller: it returns a request to
 * convert the folder into a placeholder.
 */
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using LockerUtilFileOperationRequest = EvriLix.Shared.Data.FileOperationRequest;

namespace EvriLix.FileTreeModule.Services;

internal class LocalLockerRenameHandler : BaseLockerReconcilerHandler
{
    private readonly ISyncRootPathProvider _pathProvider;

    public LocalLockerRenameHandler(ReconciledLockerInfo info, ISyncRootPathProvider pathProvider) : base(info)
    {
        _pathProvider = pathProvider;
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.LockerLocalRename;

    public override Task<OneOf<LockerUtilFileOperationRequest, None>> Reconcile(string path)
    {
        // Node.Path is a tree path, so the provider maps it to a sync-root path, which goes into
        // the request after the folder's current path.
        return Task.FromResult<OneOf<LockerUtilFileOperationRequest, None>>(new LockerUtilFileOperationRequest(FileOperation.ConvertToPlaceholder, path, _pathProvider.FromTreePath(Node.Path)));
    }
}
