/*
 * Handles LockerRemoteRename, which is chosen for an in-sync tagged folder whose node's tree path
 * differs from its local path. If a directory already exists at the node's mapped local path, it
 * returns a Rename request. Otherwise it moves the folder there itself, marks the moved folder in
 * sync and returns None.
 */
using OneOf.Types;
using OneOf;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts;

namespace EvriLix.FileTreeModule;

internal class RemoteLockerRenameHandler : BaseLockerReconcilerHandler
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApi _cloudFilterApi;

    public RemoteLockerRenameHandler(ReconciledLockerInfo info,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApi cloudFilterApi) : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
        _pathProvider = pathProvider;
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.LockerRemoteRename;

    public override Task<OneOf<FileOperationRequest, None>> Reconcile(string path)
    {
        LocalPath newPath = _pathProvider.FromTreePath(Node.Path);
        // When a directory is already at the target, the folder is not moved here. The case is
        // handed back as a Rename request instead.
        if (_fileOperationWrapper.DirectoryExists(newPath))
        {
            return Task.FromResult<OneOf<FileOperationRequest, None>>(
                new FileOperationRequest(FileOperation.Rename, path, _pathProvider.FromTreePath(Node.Path).ToString())); 
        }

        _fileOperationWrapper.MoveDir(path, newPath.ToString());
        // The in-sync mark is applied to the new path after the move, because the old path no
        // longer holds the folder.
        _cloudFilterApi.SetInSyncState(newPath.ToString(), true);

        return Task.FromResult<OneOf<FileOperationRequest, None>>(new None());
    }
}
