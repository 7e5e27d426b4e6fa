/*
 * Undoes a forbidden move instead of producing jobs, and always returns an empty job array. It
 * looks up the moved item in the file tree by its old path, and stops at once if the tree has no
 * node there. It then recreates any missing ancestor folders as placeholders and moves the file or
 * folder from its new path back to the old one. Finally, it publishes the new path on
 * ForbiddenActionsTargets. Any exception goes to the exception handler, and nothing is published
 * on that call.
 */
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;
using R3;

namespace EvriLix.JobsModule.Services.FileOperationRequestHandlers;

// Note: This handler doesn't really create jobs.
// Its purpose is to revert forbidden actions in the file system.
public class ForbiddenMoveOperationHandler : IFileOperationRequestHandler, IForbiddenActionsSource
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IExceptionHandler<ForbiddenMoveOperationHandler> _exceptionHandler;
    private readonly ILogger<ForbiddenMoveOperationHandler> _logger;

    /// <summary>
    /// Receives one value per completed revert: the path the item had been moved to. Subscribers
    /// see it through ForbiddenActionsTargets.
    /// </summary>
    private readonly Subject<string> _forbiddenActionTargetsSubject = new();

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

    public Observable<string> ForbiddenActionsTargets => _forbiddenActionTargetsSubject.AsObservable();

    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        try
        {
            _logger.LogInformation("Forbidden move action detected.");

            // The tree is searched by the old path because the tree still holds the item where it
            // was before the forbidden move.
            var affectedNodePath = _syncRootPathProvider.ToTreePath(request.OldFilePath);

            if (!_fileTreeManager.TryGetNodeWithPath(affectedNodePath, out var affectedNode))
            {
                return Task.FromResult(Array.Empty<Job>());
            }

            // Recreates the chain of folders above the old location first, so the destination of
            // the move back has its parent folders on disk.
            EnsureParentPathExists(affectedNode);

            if (_fileOperationWrapper.FileExists(request.FilePath))
            {
                // When a file sits at the new path, the node found at the old path is taken to be
                // a file. A node of any other type makes the cast throw, and the catch below
                // reports it.
                _logger.LogInformation(
                    "Moving file `{FileId}` back to locker `{LockerId}`",
                    ((FileTreeFile)affectedNode).Id,
                    affectedNode.LockerId);

                _fileOperationWrapper.Move(request.FilePath, request.OldFilePath);
            }
            else if (_fileOperationWrapper.DirectoryExists(request.FilePath))
            {
                _logger.LogInformation("Moving locker directory back to locker `{LockerId}`", affectedNode.LockerId);

                _fileOperationWrapper.MoveDir(request.FilePath, request.OldFilePath);
            }

            // Published whenever no exception occurred, even when neither a file nor a folder was
            // found at the new path and nothing was moved.
            _forbiddenActionTargetsSubject.OnNext(request.FilePath);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to revert the forbidden action.");
        }

        return Task.FromResult(Array.Empty<Job>());
    }

    /// <summary>
    /// Nodes whose Id is Guid.Empty are skipped, and the order of EnumerateAncestors is reversed
    /// before checking. Each ancestor whose folder is missing on disk becomes a placeholder inside
    /// its parent's file system path. For that reason, the parent must already exist when the child
    /// is created.
    /// </summary>
    private void EnsureParentPathExists(FileTreeNode node)
    {
        var ancestors = node.EnumerateAncestors()
            .Where(n => n.Id != Guid.Empty)
            .Reverse();

        foreach (var ancestor in ancestors)
        {
            if (!_fileOperationWrapper.DirectoryExists(_syncRootPathProvider.FromTreePath(ancestor.Path)))
            {
                // Creates a single placeholder for this ancestor. The null-forgiving Parent access
                // relies on every remaining ancestor having a parent node.
                _cloudFilterApi.CreatePlaceholders([ancestor], _syncRootPathProvider.FromTreePath(ancestor.Parent!.Path));
            }
        }
    }
}
