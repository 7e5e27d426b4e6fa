/*
 * Resolves a local item whose path clashes with an entry in the file tree, either keeping it as
 * that entry's placeholder or moving it aside. Reconcile picks a deconflicting path up front, then
 * branches on IsDirectory. A kind mismatch, or a file whose content hash differs from the tree's
 * checksum, moves the local item to that path and returns a create request for it. A match updates
 * the placeholder in place and returns no requests.
 */
using System.Runtime.CompilerServices;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;

namespace EvriLix.FileTreeModule.Services;

internal class NameCollisionWithAbandonedHandler : BaseReconcilerHandler
{
    private readonly IFileOperationWrapper _fileOperationWrapper;

    private readonly ICloudFilterApi _cloudFilterApi;

    public NameCollisionWithAbandonedHandler(
        ReconciledFileInfo info,
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApi cloudFilterApi
    )
        : base(info)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
    }

    public override ReconcilerAction Action => ReconcilerAction.NameCollisionWithAbandoned;

    public override async Task<ReconcilerHandlerResult> Reconcile(
        string path,
        ReconciliationState reconciliationState
    )
    {
        // Computed before branching, although only the move-aside branches use it; the
        // placeholder-update branches ignore it.
        var deconflictingPath = _fileOperationWrapper.GetDeconflictingPath(path);

        if (IsDirectory)
        {
            return ReconcileDirectory(path, reconciliationState.CreatedDirectories, deconflictingPath);
        }

        return await ReconcileFile(path, deconflictingPath);
    }

    private ReconcilerHandlerResult ReconcileDirectory(
        string path,
        HashSet<string> createdDirs,
        string deconflictingPath
    )
    {
        // The pattern also succeeds when PathMatchingNode is null, so a local folder with no
        // matched node is moved aside just like one matched to a file.
        if (PathMatchingNode is not FileTreeDirectory directory)
        {
            // The new path goes into the pass-wide CreatedDirectories set held by
            // ReconciliationState, which outlives this handler call.
            createdDirs.Add(deconflictingPath);
            _fileOperationWrapper.MoveDir(path, deconflictingPath);
            return new ReconcilerHandlerResult
            {
                OperationRequests = [new FileOperationRequest(FileOperation.CreateFolder, deconflictingPath, "")]
            };
        }

        // update placeholder
        var fileIdentity = new FileIdentity
        {
            Id = directory.Id,
            ModTime = directory.ModTime,
            LockerId = directory.LockerId
        };

        var placeholderUpdateData = new PlaceholderUpdateData
        {
            FileIdentity = fileIdentity,
            UpdateFlags = CfUpdateFlags.MarkInSycBit
        };

        // Both sides are folders, so the existing folder is kept, stamped with the node's Id,
        // ModTime and LockerId, and flagged in sync; no operations follow.
        _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdateData);
        return new ReconcilerHandlerResult { OperationRequests = [] };
    }

    private async Task<ReconcilerHandlerResult> ReconcileFile(string path, string deconflictingPath)
    {
        if (PathMatchingNode is not FileTreeFile file)
        {
            _fileOperationWrapper.Move(path, deconflictingPath);
            return new ReconcilerHandlerResult
            {
                OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, deconflictingPath, "")]
            };
        }

        var fileIdentity = new FileIdentity
        {
            Id = file.Id,
            ModTime = file.ModTime,
            LockerId = file.LockerId
        };

        // Built once and shared by both keep-in-place branches below: local content is not
        // dehydrated and the size comes from the tree node.
        var placeholderUpdateData = new PlaceholderUpdateData
        {
            FileIdentity = fileIdentity,
            PerformDehydration = false,
            UpdateFlags = CfUpdateFlags.NoUpdate,
            FileMetadata = new CfFsMetadata { FileInfo = FileBasicInfo.Current, FileSize = file.Size }
        };

        // not populated file
        if ((_fileOperationWrapper.GetAttributes(path) & FileAttributes.Offline) != 0)
        {
            // An offline file has no local content to hash, so it is adopted as the tree's
            // placeholder without comparing checksums.
            _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdateData);
            return new ReconcilerHandlerResult { OperationRequests = [] };
        }

        // get current checksum
        var checksum = await _fileOperationWrapper.GetHashAsync(path);

        // The local hash is converted to the tree's checksum format and compared ignoring case, so
        // hex differing only in letter case still matches.
        if (
            ChecksumHelper
                .ToFileTreeChecksum(checksum)
                .Equals(file.Checksum, StringComparison.InvariantCultureIgnoreCase)
        )
        {
            _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdateData);
            return new ReconcilerHandlerResult { OperationRequests = [] };
        }

        // The content differs from the tree's version, so the local copy is kept under the
        // deconflicting path and reported through a CreateFile request.
        _fileOperationWrapper.Move(path, deconflictingPath);
        return new ReconcilerHandlerResult
        {
            OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, deconflictingPath, "")]
        };
    }
}
