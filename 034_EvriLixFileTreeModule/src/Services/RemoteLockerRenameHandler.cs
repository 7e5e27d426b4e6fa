/*
 * Brings a remotely renamed locker folder to the node's current path. If a directory already
 * exists there, it returns a ConvertToPlaceholder request for the caller. Otherwise it moves the
 * folder itself and marks it in sync.
 */
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using LockerUtilFileOperationRequest = EvriLix.Shared.Data.FileOperationRequest;

namespace EvriLix.FileTreeModule.Services;

internal class RemoteLockerRenameHandler : BaseLockerReconcilerHandler
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApi _cloudFilterApi;

    public RemoteLockerRenameHandler(ReconciledLockerInfo info, ISyncRootPathProvider pathProvider, IFileOperationWrapper fileOperationWrapper, ICloudFilterApi cloudFilterApi) : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
        _pathProvider = pathProvider;
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.LockerRemoteRename;

    public override Task<OneOf<LockerUtilFileOperationRequest, None>> Reconcile(string path)
    {
        // The rename target is the node's tree path mapped to its sync-root location.
        var newPath = _pathProvider.FromTreePath(Node.Path);
        // When a folder already sits at the target, no move happens and conversion is left to the
        // caller, with the same mapped path as target.
        if (_fileOperationWrapper.DirectoryExists(newPath))
        {
            return Task.FromResult<OneOf<LockerUtilFileOperationRequest, None>>(new LockerUtilFileOperationRequest(FileOperation.ConvertToPlaceholder, path, _pathProvider.FromTreePath(Node.Path)));
        }

        // The move must come first, because the in-sync call below acts on newPath, which exists
        // only after the move.
        _fileOperationWrapper.MoveDir(path, newPath);
        _cloudFilterApi.SetInSyncState(newPath, true);

        return Task.FromResult<OneOf<LockerUtilFileOperationRequest, None>>(new None());
    }
}
