/*
 * Chooses which handler turns a file operation request into jobs. ResolveRequestHandler opens a
 * shared read handle on the target for every operation except DELETE and holds it until it
 * returns. It routes items at the sync root level by whether the file exists, and other items by
 * operation type. Renames and metadata updates go through ResolveHandlerForRenameOperation, which
 * inspects the placeholder through the open handle. Every failure path, and any unrecognized
 * operation type, ends in the handler that creates no jobs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class FileOperationRequestHandlerFactory : IFileOperationRequestHandlerFactory
{
    private readonly ISyncRootPathProvider _rootPathProvider;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IExceptionHandler<FileOperationRequestHandlerFactory> _exceptionHandler;
    private readonly ILogger<FileOperationRequestHandlerFactory> _logger;
    private readonly ISyncRootPathProvider _syncRootPathProvider;

    /// <summary>
    /// The handlers below are injected instances that are returned as is, so one instance of each
    /// serves every request.
    /// </summary>
    private readonly NullOperationHandler _nullOperationHandler;
    private readonly UploadFileOperationHandler _uploadFileOperationHandler;
    private readonly DeleteFileOperationHandler _deleteFileOperationHandler;
    private readonly RenameFileOperationHandler _renameFileOperationHandler;
    private readonly ForbiddenMoveOperationHandler _forbiddenMoveOperationHandler;
    private readonly LockerOperationHandler _lockerOperationHandler;

    public FileOperationRequestHandlerFactory(
        ISyncRootPathProvider rootPathProvider,
        IFileTreeManager fileTreeManager,
        ICloudFilterApi cloudFilterApi,
        ILogger<FileOperationRequestHandlerFactory> logger,
        IExceptionHandler<FileOperationRequestHandlerFactory> exceptionHandler,
        IFileOperationWrapper fileOperationWrapper,
        UploadFileOperationHandler uploadFileOperationHandler,
        DeleteFileOperationHandler deleteFileOperationHandler,
        RenameFileOperationHandler renameFileOperationHandler,
        ForbiddenMoveOperationHandler forbiddenMoveOperationHandler,
        LockerOperationHandler lockerOperationHandler,
        NullOperationHandler nullOperationHandler,
        ISyncRootPathProvider syncRootPathProvider
    )
    {
        _rootPathProvider = rootPathProvider;
        _fileTreeManager = fileTreeManager;
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
        _syncRootPathProvider = syncRootPathProvider;
        _uploadFileOperationHandler = uploadFileOperationHandler;
        _deleteFileOperationHandler = deleteFileOperationHandler;
        _renameFileOperationHandler = renameFileOperationHandler;
        _forbiddenMoveOperationHandler = forbiddenMoveOperationHandler;
        _lockerOperationHandler = lockerOperationHandler;
        _nullOperationHandler = nullOperationHandler;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    public IFileOperationRequestHandler ResolveRequestHandler(FileOperationRequest request)
    {
        try
        {
            // A deleted item has nothing to open, so DELETE gets a null handle. For the other
            // operations the handle stays open for the whole method and is passed to the rename
            // path. A not-found or sharing-violation exception raised here lands in the catches
            // below.
            using var _ = request.OperationType != FileOperation.DELETE
                ? _fileOperationWrapper.OpenReadHandle(request.FilePath, FileShare.ReadWrite)
                : null;

            // Items directly at root level, other than metadata updates, are treated as lockers.
            // An existing file there gets no jobs, and anything else, such as a directory or a
            // deleted item, goes to the locker handler.
            if (_rootPathProvider.IsInRoot(request.FilePath) && request.OperationType != FileOperation.METADATA_UPDATE)
            {
                return _fileOperationWrapper.FileExists(request.FilePath)
                    ? _nullOperationHandler
                    : _lockerOperationHandler;
            }

            return request.OperationType switch
            {
                FileOperation.CREATE or FileOperation.DIR_CREATE or FileOperation.Update => _uploadFileOperationHandler,
                FileOperation.DELETE => _deleteFileOperationHandler,
                FileOperation.RENAME or FileOperation.METADATA_UPDATE => ResolveHandlerForRenameOperation(
                    request,
                    _),
                _ => _nullOperationHandler
            };
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            _logger.LogDebug("File not found when trying to resolve a file operation request handler.");
        }
        catch (Win32Exception e) when (e.IsSharingViolation())
        {
            _logger.LogError(e,
                "Failed to resolve a handler for the file, as the file is in use.");
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to resolve request handler.", true);
        }

        return _nullOperationHandler;
    }

    /// <summary>
    /// Decides what a move means. For a cloud-tagged placeholder, a move to root level or into a
    /// different locker is forbidden, and a missing destination locker gives no handler. Changed
    /// content (ValidatedDataSize differing from OnDiskDataSize) is uploaded, and an unchanged
    /// placeholder is a plain rename. An untagged item is uploaded only if it now sits inside a
    /// known locker.
    /// </summary>
    private IFileOperationRequestHandler ResolveHandlerForRenameOperation(FileOperationRequest request, SafeHandle handle)
    {
        var treePath = _syncRootPathProvider.ToTreePath(request.FilePath);

        if (_cloudFilterApi.HasCloudTag(request.FilePath))
        {
            if (_syncRootPathProvider.IsInRoot(request.FilePath))
            {
                return _forbiddenMoveOperationHandler;
            }

            if (!_fileTreeManager.TryGetLockerNode(treePath, out var destinationLockerNode))
            {
                _logger.LogDebug("The destination locker doesn't exist. No handler will be resolved.");

                return _nullOperationHandler;
            }

            var placeholderInfo = _cloudFilterApi.GetStandardPlaceholderInfo(handle);
            // The placeholder's own locker id is compared with the locker that contains the new
            // path. For example, a file from locker L1 dropped into locker L2 fails this check and
            // is reverted.
            if (placeholderInfo.FileIdentity.LockerId != destinationLockerNode.LockerId)
            {
                return _forbiddenMoveOperationHandler;
            }

            // When the validated size differs from the on-disk size, the content is treated as
            // changed, so it is sent as an upload rather than a metadata-only rename.
            if (placeholderInfo.ValidatedDataSize != placeholderInfo.OnDiskDataSize)
            {
                return _uploadFileOperationHandler;
            }

            return _renameFileOperationHandler;
        }

        // No cloud tag means the item came from outside the synced tree. At root level that
        // produces nothing, and inside a locker it is uploaded as new content.
        if (_syncRootPathProvider.IsInRoot(request.FilePath))
        {
            return _nullOperationHandler;
        }

        return _fileTreeManager.TryGetLockerNode(treePath, out _)
            ? _uploadFileOperationHandler
            : _nullOperationHandler;
    }
}
