/*
 * Resolves a local item whose path matches a tree node (PathMatchingNode). If that node's id was
 * already known to exist locally, the item is moved aside and re-created under a deconflicted
 * name. Otherwise an item of matching kind is converted in place into the node's placeholder. A
 * file qualifies only when its hash matches the node's checksum and its cloud content can be
 * fetched. A mismatched file becomes a Delete request if the tree was last modified on this
 * machine; otherwise it is moved aside and re-created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class NameCollisionWithUntrackedHandler : BaseReconcilerHandler
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly ILogger<NameCollisionWithUntrackedHandler> _logger;

    public NameCollisionWithUntrackedHandler(
        ReconciledFileInfo info,
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApi cloudFilterApi,
        ICloudStorageService cloudStorageService,
        ILogger<NameCollisionWithUntrackedHandler> logger)
        : base(info)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
        _cloudStorageService = cloudStorageService;
        _logger = logger;
    }

    public override ReconcilerAction Action => ReconcilerAction.NameCollisionWithUntracked;

    public override async Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        var deconflictingPath = _fileOperationWrapper.GetDeconflictingPath(path);

        // If match existed locally before start of this reconciliation cycle, rename the local one and stop
        if (reconciliationState.LocallyExistingFileIds.Contains(PathMatchingNode!.Id))
        {
            // Both a directory and a file are checked, whatever IsDirectory says. If neither
            // exists, nothing moves, but the CreateFile request for the new path is still
            // returned.
            if (_fileOperationWrapper.DirectoryExists(path))
            {
                _fileOperationWrapper.MoveDir(path, deconflictingPath);
            }
            else if (_fileOperationWrapper.FileExists(path))
            {
                _fileOperationWrapper.Move(path, deconflictingPath);
            }

            return new ReconcilerHandlerResult
            {
                OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, deconflictingPath)],
            };
        }

        return IsDirectory ?
            ReconcileDirectory(path, reconciliationState.CreatedDirectories, deconflictingPath)
            : await ReconcileFile(path, deconflictingPath);
    }

    private ReconcilerHandlerResult ReconcileDirectory(string path, HashSet<string> createdDirs, string deconflictingPath)
    {
        if (PathMatchingNode is not FileTreeDirectory treeDirectory)
        {
            createdDirs.Add(deconflictingPath);
            _fileOperationWrapper.MoveDir(path, deconflictingPath);
            return new ReconcilerHandlerResult
            {
                OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, deconflictingPath)],
            };
        }

        // For a directory of matching kind, the local folder becomes the node's placeholder in
        // place, with no move and no requests.
        var identity = new FileIdentity
        {
            Id = treeDirectory.Id,
            ModTime = treeDirectory.ModTime,
            LockerId = treeDirectory.LockerId,
        };
        _cloudFilterApi.ConvertToPlaceholder(path, identity, true);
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

        // The local hash and the cloud probe are awaited together. The tuple is deconstructed in
        // argument order: the checksum first, then the existence flag.
        var (checksum, contentExists) = await TaskEx.WhenAll(
            _fileOperationWrapper.GetHashAsync(path),
            DoesCloudStorageContentExist(fileNode));
        // Matching content alone is not enough. If the stored object cannot be fetched, the file
        // falls through to the delete or move branches instead of being adopted.
        if (ChecksumHelper.ToFileTreeChecksum(checksum).Equals(fileNode.Checksum, StringComparison.InvariantCultureIgnoreCase) && contentExists)
        {
            var identity = new FileIdentity
            {
                Id = fileNode.Id,
                ModTime = fileNode.ModTime,
                LockerId = fileNode.LockerId,
            };
            _cloudFilterApi.ConvertToPlaceholder(path, identity, true);
            return new ReconcilerHandlerResult
            {
                OperationRequests = Array.Empty<FileOperationRequest>(),
            };
        }

        // On a mismatch when the tree was last modified on this machine, only a Delete request for
        // the local path is returned, and nothing is moved.
        if (FileTreeLastModifiedOnThisMachine)
        {
            return new ReconcilerHandlerResult
            {
                OperationRequests = [new FileOperationRequest(FileOperation.Delete, path)],
            };
        }

        // Otherwise the local version is kept under the deconflicted name and reported for
        // creation.
        _fileOperationWrapper.Move(path, deconflictingPath);
        return new ReconcilerHandlerResult
        {
            OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, deconflictingPath)],
        };
    }

    /// <summary>
    /// Fetching the object at the node's Url and reading the whole sequence counts as found. Any
    /// exception is logged as a warning and treated as missing. CancellationToken.None means the
    /// probe cannot be cancelled.
    /// </summary>
    private async Task<bool> DoesCloudStorageContentExist(FileTreeFile node)
    {
        try
        {
            await _cloudStorageService.GetObjects(new[] { node.Url }, CancellationToken.None).ToArrayAsync();
            return true;
        }
        catch (Exception)
        {
            _logger.LogWarning("File content was not found, it will be reuploaded");
            return false;
        }
    }
}
