/*
 * Chooses which handler should process a file operation request. The choice depends on the
 * operation type, where the path lies relative to the sync root, whether the file carries a cloud
 * tag, and which locker it belongs to. ResolveRequestHandler is the entry point and sends renames
 * and moves to ResolveHandlerForRenameOperation. Handlers are injected once and returned as shared
 * instances. Any failure while deciding falls back to the null handler instead of throwing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Services.FileOperationRequestHandlers;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services
{
    internal class FileOperationRequestHandlerFactory : IFileOperationRequestHandlerFactory
    {
        private readonly ISyncRootPathProvider _rootPathProvider;
        private readonly IFileTreeManager _fileTreeManager;
        private readonly ICloudFilterApi _cloudFilterApi;
        private readonly IFileOperationWrapper _fileOperationWrapper;
        private readonly IExceptionHandler<FileOperationRequestHandlerFactory> _exceptionHandler;
        private readonly ILogger<FileOperationRequestHandlerFactory> _logger;
        private readonly ISyncRootPathProvider _syncRootPathProvider;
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
            ISyncRootPathProvider syncRootPathProvider)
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

        /// <summary>
        /// Always returns a handler, never null.
        /// </summary>
        public IFileOperationRequestHandler ResolveRequestHandler(FileOperationRequest request)
        {
            try
            {
                // For every type but Delete, a read handle is opened with ReadWrite sharing. It is
                // disposed when the method returns, and it is passed on so placeholder info can be
                // read for renames and moves.
                using var handle = request.OperationType != FileOperation.Delete
                    ? _fileOperationWrapper.OpenReadHandle(request.FilePath, FileShare.ReadWrite)
                    : null;

                // In-root requests other than renames, including moves, never reach the switch. An
                // existing file gets the null handler; otherwise the locker handler is returned.
                if (_rootPathProvider.IsInRoot(request.FilePath) && request.OperationType != FileOperation.Rename)
                {
                    return _fileOperationWrapper.FileExists(request.FilePath)
                        ? _nullOperationHandler
                        : _lockerOperationHandler;
                }

                // Unlisted operation types get the null handler.
                return request.OperationType switch
                {
                    FileOperation.NewFile or FileOperation.NewFolder => _uploadFileOperationHandler,

                    FileOperation.Delete => _deleteFileOperationHandler,

                    FileOperation.Rename or FileOperation.Move => ResolveHandlerForRenameOperation(request, handle),

                    _ => _nullOperationHandler,
                };
            }
            catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
            {
                // This and the two catch handlers below only log. Control then falls through to
                // the null handler at the end.
                _logger.LogDebug("File not found when trying to resolve a file operation request handler.");
            }
            catch (Win32Exception e) when (e.IsSharingViolation())
            {
                _logger.LogError(e, "Failed to resolve a handler for the file, as the file is in use.");
            }
            catch (Exception e)
            {
                _exceptionHandler.HandleAsError(e, "Failed to resolve request handler.");
            }

            return _nullOperationHandler;
        }

        /// <summary>
        /// Cloud-tagged files are checked against their destination locker to pick the forbidden,
        /// upload or rename handler. Untagged files become uploads only when they land inside a
        /// locker outside the root.
        /// </summary>
        private IFileOperationRequestHandler ResolveHandlerForRenameOperation(FileOperationRequest request, SafeHandle handle)
        {
            var treePath = _syncRootPathProvider.ToTreePath(request.FilePath);

            if (_cloudFilterApi.HasCloudTag(request.FilePath))
            {
                // Only Rename requests can reach here with an in-root path, since other in-root
                // requests are handled earlier. A tagged file there is refused.
                if (_syncRootPathProvider.IsInRoot(request.FilePath))
                {
                    return _forbiddenMoveOperationHandler;
                }

                // With no locker at the destination tree path, no handler does any work.
                if (!_fileTreeManager.TryGetLockerNode(treePath, out var destinationLocker))
                {
                    _logger.LogDebug("The destination locker doesn't exist. No handler will be resolved.");

                    return _nullOperationHandler;
                }

                // The handle opened in ResolveRequestHandler is always non-null here, because only
                // deletes skip opening it.
                var placeholderInfo = _cloudFilterApi.GetStandardPlaceholderInfo(handle);

                // A placeholder whose locker id differs from the destination's is being moved
                // across lockers, which is refused.
                if (placeholderInfo.FileIdentity.LockerId != destinationLocker.LockerId)
                {
                    return _forbiddenMoveOperationHandler;
                }

                // When the validated and on-disk sizes differ, the file goes to the upload handler
                // rather than the rename handler.
                if (placeholderInfo.ValidatedDataSize != placeholderInfo.OnDiskDataSize)
                {
                    return _uploadFileOperationHandler;
                }

                return _renameFileOperationHandler;
            }

            // An untagged file is ignored when it is in the root or outside any locker. Otherwise
            // it is treated as a new upload.
            if (_syncRootPathProvider.IsInRoot(request.FilePath))
            {
                return _nullOperationHandler;
            }

            if (!_fileTreeManager.TryGetLockerNode(treePath, out var _))
            {
                return _nullOperationHandler;
            }

            return _uploadFileOperationHandler;
        }
    }
}
