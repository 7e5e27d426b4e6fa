using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

/// <summary>
/// Settles an item whose tree path differs from its local path and whose content may also differ;
/// the rename result is merged with any content-change result.
/// </summary>
internal class ChangedAndRenamedHandler : BaseReconcilerHandler
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IReconcilerHandlerFactory _handlerFactory;
    private readonly ILogger<ChangedAndRenamedHandler> _logger;

    public ChangedAndRenamedHandler(
        ReconciledFileInfo info,
        ISyncRootPathProvider pathProvider,
        ICloudFilterApi cloudFilterApi,
        IFileOperationWrapper fileOperationWrapper,
        IReconcilerHandlerFactory handlerFactory,
        ILogger<ChangedAndRenamedHandler> logger)
        : base(info)
    {
        _pathProvider = pathProvider;
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
        _handlerFactory = handlerFactory;
        _logger = logger;
    }

    public override ReconcilerAction Action => ReconcilerAction.ChangedAndRenamed;

    public override async Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // Directories only need their path settled, so they skip the content checks.
        if (Node is FileTreeDirectory)
        {
            return await ReconcileRename(path, reconciliationState.CreatedDirectories);
        }

        if (Node is not FileTreeFile)
        {
            return new ReconcilerHandlerResult { OperationRequests = Array.Empty<FileOperationRequest>() };
        }

        // If has been changed on remote & it is a placeholder & it is out of sync, we need to convert to placeholder first
        if (!IsInSync && IsModifiedOnRemote)
        {
            // Out of sync and changed remotely at once is handled as a fresh upload only, with no
            // rename step.
            return new ReconcilerHandlerResult
            {
                OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, path)],
            };
        }

        // The rename runs before the content handler, so when the file is moved on disk here the
        // content handler works on it at its new path. Its requests come first in the merged
        // array, before the content requests.
        var fromRenameReconcile = await ReconcileRename(path, reconciliationState.CreatedDirectories);
        var contentPath = FileTreeLastModifiedOnThisMachine ? path : _pathProvider.FromTreePath(Node!.Path).ToString();

        // If hidden/online-only and out of sync, reconcile as changed locally first
        // If hidden/online-only and IS modified on remote, reconcile the changes onto the local file first
        var isOutOfSync = !IsInSync && !IsModifiedOnRemote;
        var isModifiedOnRemote = IsModifiedOnRemote && IsInSync;
        ReconcilerHandlerResult? fromChangedReconcile = null;
        if (isOutOfSync || isModifiedOnRemote)
        {
            var actionToPerform = isOutOfSync ? ReconcilerAction.ChangedLocally : ReconcilerAction.ChangedRemotely;
            fromChangedReconcile = await _handlerFactory.GetFor(
                new FileSystemItem { Path = contentPath, IsDirectory = IsDirectory },
                actionToPerform).Reconcile(contentPath, reconciliationState);
        }

        return new ReconcilerHandlerResult
        {
            OperationRequests = fromRenameReconcile.OperationRequests.Concat(
                fromChangedReconcile?.OperationRequests ?? Array.Empty<FileOperationRequest>()).ToArray(),
            ShouldDelete = false,
        };
    }

    private Task<ReconcilerHandlerResult> ReconcileRename(string path, HashSet<string> createdDirs)
    {
        // When this machine made the last tree change, the local path is taken as the truth and
        // the tree path is updated, so nothing is moved on disk.
        if (FileTreeLastModifiedOnThisMachine)
        {
            var treePath = _pathProvider.FromTreePath(Node!.Path).ToString();
            return Task.FromResult(new ReconcilerHandlerResult
            {
                OperationRequests = [new FileOperationRequest(FileOperation.ChangeFileTreePath, path, treePath)],
            });
        }

        var destinationPath = _pathProvider.FromTreePath(Node!.Path).ToString();

        // Whatever already sits at the destination is moved aside first so the move cannot
        // overwrite it.
        EnsureNotColliding(destinationPath);

        if (IsDirectory)
        {
            _fileOperationWrapper.MoveDir(path, destinationPath);
            // Recorded so later handlers in this cycle know the directory was created by
            // reconciliation.
            createdDirs.Add(destinationPath);
        }
        else
        {
            _fileOperationWrapper.Move(path, destinationPath);
        }

        // Moved placeholder is still pending, we need to call set in-sync state on it; a file
        // changed locally stays pending so its upload is not skipped
        if (IsInSync || IsDirectory)
            _cloudFilterApi.SetInSyncState(destinationPath, true);
        return Task.FromResult(new ReconcilerHandlerResult
        {
            OperationRequests = Array.Empty<FileOperationRequest>(),
        });
    }

    /// <summary>
    /// Checks directory before file; at most one item is moved aside to a deconflicting path.
    /// </summary>
    private void EnsureNotColliding(string destinationPath)
    {
        if (_fileOperationWrapper.DirectoryExists(destinationPath))
        {
            var newPath = _fileOperationWrapper.GetDeconflictingPath(destinationPath);
            _fileOperationWrapper.MoveDir(destinationPath, newPath);
            return;
        }

        if (_fileOperationWrapper.FileExists(destinationPath))
        {
            var newPath = _fileOperationWrapper.GetDeconflictingPath(destinationPath);
            _fileOperationWrapper.Move(destinationPath, newPath);
        }
    }
}
