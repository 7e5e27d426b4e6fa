/*
 * Reverts a move that is not allowed and reports it instead of creating jobs. CreateJobs finds the
 * tree node at the old path, and EnsureParentPathExists recreates any missing ancestor folders as
 * placeholders. The file or directory is then moved back to its old path and the new path is
 * published on ForbiddenActionsTargets. The returned job array is empty on every path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule;

public class ForbiddenMoveOperationHandler : IFileOperationRequestHandler, IForbiddenActionsSource
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IExceptionHandler<ForbiddenMoveOperationHandler> _exceptionHandler;
    private readonly ILogger<ForbiddenMoveOperationHandler> _logger;

    /// <summary>
    /// Subscribers to ForbiddenActionsTargets get the new local path of each reverted item. Nothing
    /// is published when the old path is not in the tree or when the revert throws before
    /// publishing.
    /// </summary>
    private readonly Subject<string> _forbiddenActionTargetsSubject = new();

    public Observable<string> ForbiddenActionsTargets => _forbiddenActionTargetsSubject.AsObservable();

    public ForbiddenMoveOperationHandler(
        IFileOperationWrapper fileOperationWrapper,
        IExceptionHandler<ForbiddenMoveOperationHandler> exceptionHandler,
        IFileTreeManager fileTreeManager,
        ISyncRootPathProvider syncRootPathProvider,
        ILogger<ForbiddenMoveOperationHandler> logger,
        ICloudFilterApi cloudFilterApi)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _exceptionHandler = exceptionHandler;
        _fileTreeManager = fileTreeManager;
        _syncRootPathProvider = syncRootPathProvider;
        _logger = logger;
        _cloudFilterApi = cloudFilterApi;
    }

    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        try
        {
            _logger.LogInformation("Forbidden move action detected.");

            var lockerPath = _syncRootPathProvider.ToTreePath(request.OldFilePath);

            if (!_fileTreeManager.TryGetNodeWithPath(lockerPath, out var node))
            {
                return Task.FromResult(Array.Empty<Job>());
            }

            // Ancestors must exist locally before the move back, otherwise the target folder of
            // the move is missing.
            EnsureParentPathExists(node);

            if (_fileOperationWrapper.FileExists(request.FilePath))
            {
                _logger.LogInformation("Moving file `{FileId}` back to locker `{LockerId}`", ((FileTreeFile)node).Id, node.LockerId);
                _fileOperationWrapper.Move(request.FilePath, request.OldFilePath);
            }
            else if (_fileOperationWrapper.DirectoryExists(request.FilePath))
            {
                _logger.LogInformation("Moving locker directory back to locker `{LockerId}`", node.LockerId);
                _fileOperationWrapper.MoveDir(request.FilePath, request.OldFilePath);
            }

            // Published even if the item was found neither as a file nor as a directory and
            // nothing was moved.
            _forbiddenActionTargetsSubject.OnNext(request.FilePath);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to revert the forbidden action.", true);
        }

        return Task.FromResult(Array.Empty<Job>());
    }

    /// <summary>
    /// Ancestors with an empty Guid id are skipped. The rest are visited in reverse of the order
    /// EnumerateAncestors yields them. Each missing one is created as a placeholder inside its
    /// parent's local path, so a parent has to exist before its child.
    /// </summary>
    private void EnsureParentPathExists(FileTreeNode node)
    {
        var ancestorNodes = node
            .EnumerateAncestors()
            .Where(n => n.Id != Guid.Empty);

        foreach (var ancestorNode in ancestorNodes.Reverse())
        {
            var localAncestorPath = _syncRootPathProvider.FromTreePath(ancestorNode.Path);

            if (!_fileOperationWrapper.DirectoryExists(localAncestorPath))
            {
                _cloudFilterApi.CreatePlaceholders(
                    new FileTreeNode[] { ancestorNode },
                    _syncRootPathProvider.FromTreePath(ancestorNode.Parent.Path));
            }
        }
    }
}
