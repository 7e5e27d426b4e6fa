using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.FileTreeModule.Contracts;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using Microsoft.Extensions.Logging;

namespace EvriLix.FileTreeModule.Services;

/// <summary>
/// Likely caused by the following action:
/// * Renamed or moved the file or the folder on the local disk
/// </summary>
internal class ChangedAndRenamedHandler : BaseReconcilerHandler
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IReconcilerHandlerFactory _handlerFactory;
    private readonly ILogger<ChangedAndRenamedHandler> _logger;

    public ChangedAndRenamedHandler(ReconciledFileInfo info,
                                    ISyncRootPathProvider pathProvider,
                                    ICloudFilterApi cloudFilterApi,
                                    IFileOperationWrapper fileOperationWrapper, 
                                    IReconcilerHandlerFactory handlerFactory,
                                    ILogger<ChangedAndRenamedHandler> logger) : base(info)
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
        // Directories carry no content, so only the rename is reconciled.
        if (Node is FileTreeDirectory)
        {
            return await ReconcileRename(path, reconciliationState.CreatedDirectories);
        }

        // Anything neither a directory nor a file gets no requests at all.
        if (Node is not FileTreeFile)
        {
            // We never defined how/what to do in case of symbolic links so
            // we just skip the operation altogether.
            return new ReconcilerHandlerResult()
            {
                OperationRequests = []
            };
        }

        // Changed locally while the remote also changed: the local content wins by uploading at
        // the current local path, and the rename is not applied.
        if (!IsInSync && IsModifiedOnRemote)
        {
            return new ReconcilerHandlerResult()
            {
                OperationRequests =
                [
                    new FileOperationRequest(FileOperation.Upload, path)
                ]
            };
        }

        // The rename runs before the content handler, so when the file is moved on disk here the
        // content handler works on it at its new path.
        var result = await ReconcileRename(path, reconciliationState.CreatedDirectories);
        var contentPath = FileTreeLastModifiedOnThisMachine ? path : _pathProvider.FromTreePath(Node.Path);

        ReconcilerHandlerResult? fileChangeResult = null;
        // Exactly one side changed, so the matching ChangedLocally or ChangedRemotely handler
        // supplies the content requests, which are then combined with the rename result below.
        if (!IsInSync && !IsModifiedOnRemote ||
                 IsModifiedOnRemote && IsInSync)
        {
            var action = !IsInSync && !IsModifiedOnRemote ? ReconcilerAction.ChangedLocally : ReconcilerAction.ChangedRemotely;
            fileChangeResult = await _handlerFactory.GetFor(new FileSystemItem
            {
                Path = contentPath,
                IsDirectory = IsDirectory,
            }, action).Reconcile(contentPath, reconciliationState);
        }

        // Rename requests come first, followed by the content requests; ShouldDelete stays false
        // so the tree entry is kept.
        return new ReconcilerHandlerResult()
        {
            OperationRequests = result.OperationRequests
                .Concat(fileChangeResult?.OperationRequests ?? Array.Empty<FileOperationRequest>())
                .ToArray(),
            ShouldDelete = false
        };
    }

    private Task<ReconcilerHandlerResult> ReconcileRename(string path, HashSet<string> createdDirs)
    {
        // When the tree was last changed on this machine, the local name is authoritative, so a
        // remote move is requested instead of moving on disk.
        if (FileTreeLastModifiedOnThisMachine)
        {
            var interopPath = _pathProvider.FromTreePath(Node.Path);
            return Task.FromResult(new ReconcilerHandlerResult()
            {
                OperationRequests =
                [
                    new FileOperationRequest(FileOperation.Move, path, interopPath)
                ]
            });
        }
        // Otherwise the tree name wins: the local item is moved on disk to the tree's location.
        var destinationPath = _pathProvider.FromTreePath(Node.Path);

        // Must run before the move so an item already at the destination, such as one differing
        // only by case, is moved aside first.
        EnsureNotColliding(destinationPath);
        if (IsDirectory)
        {
            _fileOperationWrapper.MoveDir(path, destinationPath);
            // Records the new directory in the shared reconciliation state for later handlers in
            // this pass.
            createdDirs.Add(destinationPath);
        }
        else
        {
            _fileOperationWrapper.Move(path, destinationPath);
        }

        // The disk move is not treated as a change to upload, so the destination is marked in
        // sync; a file changed locally stays pending so its upload is not skipped.
        if (IsInSync || IsDirectory)
            _cloudFilterApi.SetInSyncState(destinationPath, true);

        return Task.FromResult(new ReconcilerHandlerResult()
        {
            OperationRequests = []
        });
    }

    /// <summary>
    /// Given a destination path for a rename operation, verify if something is
    /// preventing it from succeeding. If so, move out of the way whatever is blocking.
    /// This might be needed due to differences in case sensitiveness between (for example)
    /// Windows and macOS: we match filenames as case sensitive, meaning that theoretically
    /// two differing files, like "File.txt" and "file.txt", can exist in the same directory.
    /// When we rename (by moving since our filename are always the same length) a file
    /// to a destination that compares equal in C#, but not on the actual file system
    /// (e.g. renaming a file from "File.txt" to "file.txt" on Windows),
    /// then the operation might fail.
    /// The solution is to not do file matching in a case sensitive way.
    /// This is not trivial and would require lots of changes on different places.
    ///
    /// Instead, before moving on this situation, we rename the file or folder that would
    /// prevent the move operation with a deconflicted name
    /// (e.g. a "new [something]" name is replaced by "new [something] (2)", and so on)
    /// This also works if the file or folder is actually the same and has different casing
    /// because the old name will be preserved.
    /// </summary>
    private void EnsureNotColliding(string destinationPath)
    {
        // Only one item can occupy the destination, so after moving a directory aside the file
        // check is skipped.
        if (_fileOperationWrapper.DirectoryExists(destinationPath))
        {
            var deconflictedPath = _fileOperationWrapper.GetDeconflictingPath(destinationPath);
            _fileOperationWrapper.MoveDir(source: destinationPath, target: deconflictedPath);
            return;
        }

        if (_fileOperationWrapper.FileExists(destinationPath))
        {
            var deconflictedPath = _fileOperationWrapper.GetDeconflictingPath(destinationPath);
            _fileOperationWrapper.Move(source: destinationPath, target: deconflictedPath);
        }
    }
}
