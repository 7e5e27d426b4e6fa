/*
 * Turns a rename request into one move or rename job. First it opens a read handle on the new path
 * and keeps it until the method returns; the handle supplies both the placeholder identity and the
 * USN. The item is looked up in the file tree by its old path. If the tree already has a node at
 * the new path with the same id as the file's placeholder, the rename has already been applied and
 * no job is made. Otherwise the job is a move when the parent folders differ and a rename when
 * they match, and it is stamped with the file's USN. Any exception returns an empty array, with
 * logging that depends on the kind of exception.
 */
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Services.FileOperationRequestHandlers;

internal class RenameFileOperationHandler : IFileOperationRequestHandler
{
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IJobFactory _jobFactory;
    private readonly IExceptionHandler<RenameFileOperationHandler> _exceptionHandler;
    private readonly ILogger<RenameFileOperationHandler> _logger;

    public RenameFileOperationHandler(
        ISyncRootPathProvider syncRootPathProvider,
        IFileOperationWrapper fileOperationWrapper,
        IFileTreeManager fileTreeManager,
        IJobFactory jobFactory,
        IExceptionHandler<RenameFileOperationHandler> exceptionHandler,
        ILogger<RenameFileOperationHandler> logger,
        ICloudFilterApi cloudFilterApi)
    {
        _syncRootPathProvider = syncRootPathProvider;
        _fileTreeManager = fileTreeManager;
        _logger = logger;
        _jobFactory = jobFactory;
        _exceptionHandler = exceptionHandler;
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
    }

    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        try
        {
            // Opening the handle first makes a vanished file fail here, before any tree work.
            // FileShare.ReadWrite lets other processes keep reading and writing the file while it
            // is open.
            using var fileHandle = _fileOperationWrapper.OpenReadHandle(request.FilePath, FileShare.ReadWrite);
            var oldTreePath = _syncRootPathProvider.ToTreePath(request.OldFilePath);
            var newTreePath = _syncRootPathProvider.ToTreePath(request.FilePath);

            // Without a node at the old path there is no tree entry to rename.
            if (!_fileTreeManager.TryGetNodeWithPath(oldTreePath, out var oldNode))
            {
                _logger.LogWarning("Couldn't find a file to rename in the tree, skipping rename file operation.");

                return Task.FromResult(Array.Empty<Job>());
            }

            if (_fileTreeManager.TryGetNodeWithPath(newTreePath, out var newNode))
            {
                // Placeholder info is read through the open handle. If it is null, the comparison
                // is false, the node is not treated as identical, and a job is still created.
                var isIdenticalNode = _cloudFilterApi.GetBasicPlaceholderInfo(fileHandle)?.FileIdentity.Id == newNode.Id;

                // If the file tree node is already synced with the one currently being renamed, then it means it has been already renamed.
                if (isIdenticalNode)
                {
                    return Task.FromResult(Array.Empty<Job>());
                }
            }

            // The parents are compared with ordinal, case-sensitive string equality. For example,
            // C:\r\a\x.txt to C:\r\b\x.txt gives a move job, and C:\r\a\x.txt to C:\r\a\y.txt
            // gives a rename job. A change only in the parent's letter case also counts as a move.
            var parentOldPath = Directory.GetParent(request.OldFilePath)!.FullName;
            var parentNewPath = Directory.GetParent(request.FilePath)!.FullName;

            var job = !parentOldPath.Equals(parentNewPath)
                ? _jobFactory.CreateMoveJob(oldNode.Id, oldNode.LockerId, request.OldFilePath, request.FilePath, request.IsFromReconciler)
                : _jobFactory.CreateRenameJob(oldNode.Id, oldNode.LockerId, request.OldFilePath, request.FilePath, request.IsFromReconciler);

            // The USN is read from the same handle that was used for the identity check, after the
            // job is built.
            job.Usn = _fileOperationWrapper.GetUsn(fileHandle).Usn;

            return Task.FromResult<Job[]>([job]);
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            // The file was renamed again or deleted before its handle could be opened, so there is
            // nothing left to rename.
            _logger.LogDebug("Failed to create an upload job for the file. File `{Path}` was not found.", request.FilePath);

            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Win32Exception e) when (e.IsSharingViolation())
        {
            // Another process holds the file in a mode that conflicts with the ReadWrite-shared
            // read handle, so no job is created.
            _logger.LogError(e, "Failed to create a rename job for the file, as the file is in use.");

            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Exception e)
        {
            // Any other failure is reported through the exception handler, and the request
            // produces no jobs.
            _exceptionHandler.HandleAsError(e, "Failed to create a rename job.");

            return Task.FromResult(Array.Empty<Job>());
        }
    }
}
