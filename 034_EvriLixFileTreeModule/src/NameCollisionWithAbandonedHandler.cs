/*
 * Resolves a local item whose path matches a tree node (PathMatchingNode). When that node is the
 * same kind as the local item, the item is adopted in place: a directory is marked in sync, and a
 * file keeps its content if it is dehydrated or if its hash matches the node's checksum. Otherwise
 * the item is moved to a deconflicted path, and a CreateFile request for that path is returned.
 * The deconflicted path is computed once at the start, but only the move branches use it.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class NameCollisionWithAbandonedHandler : BaseReconcilerHandler
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApi _cloudFilterApi;

    public NameCollisionWithAbandonedHandler(
        ReconciledFileInfo info,
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApi cloudFilterApi)
        : base(info)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
    }

    public override ReconcilerAction Action => ReconcilerAction.NameCollisionWithAbandoned;

    public override async Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        var deconflictingPath = _fileOperationWrapper.GetDeconflictingPath(path);
        return IsDirectory ?
            ReconcileDirectory(path, reconciliationState.CreatedDirectories, deconflictingPath)
            : await ReconcileFile(path, deconflictingPath);
    }

    private ReconcilerHandlerResult ReconcileDirectory(string path, System.Collections.Generic.HashSet<string> createdDirs, string deconflictingPath)
    {
        // A null node, or a node that is a file, cannot match this directory. The new directory
        // path is added to the shared CreatedDirectories set before the move.
        if (PathMatchingNode is not FileTreeDirectory treeDirectory)
        {
            createdDirs.Add(deconflictingPath);
            _fileOperationWrapper.MoveDir(path, deconflictingPath);
            return new ReconcilerHandlerResult
            {
                OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, deconflictingPath)],
            };
        }

        var identity = new FileIdentity
        {
            Id = treeDirectory.Id,
            ModTime = treeDirectory.ModTime,
            LockerId = treeDirectory.LockerId,
        };
        var placeholderUpdate = new PlaceholderUpdateData
        {
            FileIdentity = identity,
            UpdateFlags = CfUpdateFlags.MarkInSync,
        };
        // MarkInSync with the node's id, mod time and locker id binds the existing local directory
        // to the node without recreating it or returning requests.
        _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdate);
        return new ReconcilerHandlerResult
        {
            OperationRequests = Array.Empty<FileOperationRequest>(),
        };
    }

    private async Task<ReconcilerHandlerResult> ReconcileFile(string path, string deconflictingPath)
    {
        if (PathMatchingNode is not FileTreeFile fileNode)
        {
            _fileOperationWrapper.Move(path, deconflictingPath);
            return new ReconcilerHandlerResult
            {
                OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, deconflictingPath)],
            };
        }

        var identity = new FileIdentity
        {
            Id = fileNode.Id,
            ModTime = fileNode.ModTime,
            LockerId = fileNode.LockerId,
        };
        // PerformDehydration false keeps any local content. The size comes from the node, so the
        // placeholder metadata matches the tree entry.
        var placeholderUpdate = new PlaceholderUpdateData
        {
            FileIdentity = identity,
            PerformDehydration = false,
            UpdateFlags = CfUpdateFlags.None,
            FileMetadata = new CfFsMetadata
            {
                FileInfo = FileBasicInfo.Current,
                FileSize = fileNode.Size,
            },
        };

        // Check if file is dehydrated placeholder
        if (_fileOperationWrapper.GetAttributes(path).HasFlag(System.IO.FileAttributes.Offline))
        {
            _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdate);
            return new ReconcilerHandlerResult
            {
                OperationRequests = Array.Empty<FileOperationRequest>(),
            };
        }

        // Check if hydrated placeholder wasn't mistaken with abandoned, check checksum
        var checksum = await _fileOperationWrapper.GetHashAsync(path);
        // The local hash is converted to the tree's checksum format and compared
        // case-insensitively. Equal content means the file already matches the node, so only its
        // placeholder data is refreshed.
        if (ChecksumHelper.ToFileTreeChecksum(checksum).Equals(fileNode.Checksum, StringComparison.InvariantCultureIgnoreCase))
        {
            _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdate);
            return new ReconcilerHandlerResult
            {
                OperationRequests = Array.Empty<FileOperationRequest>(),
            };
        }

        // The content differs from the node, so the local version is kept under the deconflicted
        // name and reported for creation.
        _fileOperationWrapper.Move(path, deconflictingPath);
        return new ReconcilerHandlerResult
        {
            OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, deconflictingPath)],
        };
    }
}
