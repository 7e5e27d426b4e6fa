/*
 * Resolves a clash between a local item and the tree node matching its path. It either moves the
 * local item to a deconflicting path, converts it in place to a placeholder, or requests an
 * upload. Reconcile picks the route from the shared reconciliation state and from whether the item
 * is a directory. The file route hashes the local file and checks cloud storage at the same time
 * before deciding. Moves and conversions happen at once, and follow-up work is returned as
 * operation requests.
 */
using Microsoft.Extensions.Logging;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions.Async;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;

namespace EvriLix.FileTreeModule.Services;

internal class NameCollisionWithUntrackedHandler : BaseReconcilerHandler
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly ILogger<NameCollisionWithUntrackedHandler> _logger;

    public NameCollisionWithUntrackedHandler(ReconciledFileInfo info,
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
        // Computed for every branch, though the two in-place conversion routes never use it. Every
        // move and placeholder request below targets this path.
        var deconflictingPath = _fileOperationWrapper.GetDeconflictingPath(path);

        // We ensured while deriving ActionsMap that PathMatchingNode is not null
        if (reconciliationState.LocallyExistingFileIds.Contains(PathMatchingNode!.Id))
        {
            // rename existing
            if (_fileOperationWrapper.DirectoryExists(path))
            {
                // The item at path is moved aside as a directory or, failing that, as a file. If
                // neither exists, nothing moves but the placeholder is still requested.
                _fileOperationWrapper.MoveDir(path, deconflictingPath);
            }
            else if (_fileOperationWrapper.FileExists(path))
            {
                _fileOperationWrapper.Move(path, deconflictingPath);
            }

            return new ReconcilerHandlerResult
            {
                OperationRequests = new[]
                {
                    new FileOperationRequest(FileOperation.CreatePlaceholder, deconflictingPath),
                },
            };
        }

        // rename new
        if (IsDirectory)
        {
            // The node id is not among the local ids, so the local item is handled by its kind.
            // Directories are resolved synchronously, and files after hashing and a storage check.
            return ReconcileDirectory(path, reconciliationState.CreatedDirectories, deconflictingPath);
        }

        return await ReconcileFile(path, deconflictingPath);
    }

    private ReconcilerHandlerResult ReconcileDirectory(
        string path,
        HashSet<string> createdDirs,
        string deconflictingPath)
    {
        // We ensured while deriving ActionsMap that PathMatchingNode is not null
        if (PathMatchingNode is not FileTreeDirectory directory)
        {
            // Adds the new location to the caller's CreatedDirectories set before moving, so the
            // change stays visible in the shared state after this returns.
            createdDirs.Add(deconflictingPath);
            _fileOperationWrapper.MoveDir(path, deconflictingPath);

            return new ReconcilerHandlerResult
            {
                OperationRequests = new[]
                {
                    new FileOperationRequest(FileOperation.CreatePlaceholder, deconflictingPath),
                },
            };
        }

        // The node's id, modification time and locker id are attached to the existing local
        // directory during conversion, which leaves nothing further to request.
        var identity = new FileIdentity
        {
            Id = directory.Id,
            ModTime = directory.ModTime,
            LockerId = directory.LockerId,
        };

        // Convert directory to placeholder if it is the exactly the same within file tree
        _cloudFilterApi.ConvertToPlaceholder(path, identity, restorePinState: true);

        return new ReconcilerHandlerResult { OperationRequests = [] };
    }

    private async Task<ReconcilerHandlerResult> ReconcileFile(string path, string deconflictingPath)
    {
        var node = PathMatchingNode;

        // File was recreated
        if (node is not FileTreeFile fileNode)
        {
            _fileOperationWrapper.Move(path, deconflictingPath);

            return new ReconcilerHandlerResult
            {
                OperationRequests = new[]
                {
                    new FileOperationRequest(FileOperation.CreatePlaceholder, deconflictingPath),
                },
            };
        }

        // Hashing and the storage probe run concurrently. A failed probe yields false rather than
        // an exception.
        var (confirmedChecksum, isInStorage) = await TaskEx.WhenAll(_fileOperationWrapper.GetHashAsync(path),
                                                                    DoesCloudStorageContentExist(fileNode));

        // Node is up to date
        if (ChecksumHelper.ToFileTreeChecksum(confirmedChecksum)
                          .Equals(fileNode.Checksum, StringComparison.InvariantCultureIgnoreCase) &&
            isInStorage)
        {
            // Reached only when the converted checksum equals the node's, ignoring case, and the
            // content exists in storage. A match without stored content falls through to the
            // branches below.
            var identity = new FileIdentity
            {
                Id = fileNode.Id,
                ModTime = fileNode.ModTime,
                LockerId = fileNode.LockerId,
            };

            // Convert file to placeholder if it is the exactly the same within file tree
            _cloudFilterApi.ConvertToPlaceholder(path, identity, restorePinState: true);

            return new ReconcilerHandlerResult { OperationRequests = [] };
        }

        // Content differs or the stored copy is missing. If the tree's last change came from this
        // machine, the file is uploaded from its current path without being moved.
        if (FileTreeLastModifiedOnThisMachine)
        {
            return new ReconcilerHandlerResult
            {
                OperationRequests = new[]
                {
                    new FileOperationRequest(FileOperation.Upload, path),
                },
            };
        }

        _fileOperationWrapper.Move(path, deconflictingPath);

        return new ReconcilerHandlerResult
        {
            OperationRequests = new[]
            {
                new FileOperationRequest(FileOperation.CreatePlaceholder, deconflictingPath),
            },
        };
    }

    /// <summary>
    /// Returns true only if the object for the node's Url enumerates fully. Any exception is logged
    /// as a warning and reported as false.
    /// </summary>
    private async Task<bool> DoesCloudStorageContentExist(FileTreeFile node)
    {
        try
        {
            // Without ToArrayAsync() an exception won't be called because it can be iterated one by one
            await _cloudStorageService.GetObjects(new[] { node.Url }).ToArrayAsync();

            return true;
        }
        catch (Exception)
        {
            _logger.LogWarning("File content was not found, it will be reuploaded");
            return false;
        }
    }
}
