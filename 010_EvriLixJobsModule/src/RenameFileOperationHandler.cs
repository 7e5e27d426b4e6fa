/*
 * Turns a rename or move of a synced placeholder into one job that carries the item's current USN.
 * CreateJobs keeps a shared read handle on the new path for the whole method, using it both to
 * read the placeholder id and to get the USN. It looks up the node at the old tree path and skips
 * the request when the tree already holds this same item at the new path. It picks a move job when
 * the parent folder changed and a rename job otherwise.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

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
        ICloudFilterApi cloudFilterApi
    )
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
            using var handle = _fileOperationWrapper.OpenReadHandle(request.FilePath, FileShare.ReadWrite);
            var oldPath = _syncRootPathProvider.ToTreePath(request.OldFilePath);
            var newPath = _syncRootPathProvider.ToTreePath(request.FilePath);
            if (!_fileTreeManager.TryGetNodeWithPath(oldPath, out var node))
            {
                _logger.LogWarning("Couldn't find a file to rename in the tree, skipping rename file operation.");
                return Task.FromResult(Array.Empty<Job>());
            }

            // If the new path is already in the tree and the placeholder's id equals that node's
            // id, the tree already reflects the rename, so no job is made. A null placeholder info
            // gives a null id, which never matches, so processing continues.
            if (_fileTreeManager.TryGetNodeWithPath(newPath, out var newNode))
            {
                var id = _cloudFilterApi.GetBasicPlaceholderInfo(handle)?.FileIdentity.Id;
                if (id == newNode.Id)
                {
                    return Task.FromResult(Array.Empty<Job>());
                }
            }

            // The parent folders are compared with string.Equals, which is ordinal and
            // case-sensitive. For example, C:\L\a.txt to C:\L\b.txt is a rename, and C:\L\x\a.txt
            // to C:\L\a.txt is a move. A parent that differs only in letter case also counts as a
            // move.
            var oldFolder = Directory.GetParent(request.OldFilePath).FullName;
            var newFolder = Directory.GetParent(request.FilePath).FullName;
            RenameJob job;
            if (!oldFolder.Equals(newFolder))
            {
                job = _jobFactory.CreateMoveJob(
                    node.Id,
                    node.LockerId,
                    request.OldFilePath,
                    request.FilePath,
                    request.IsFromReconciler);
            }
            else
            {
                job = _jobFactory.CreateRenameJob(
                    node.Id,
                    node.LockerId,
                    request.OldFilePath,
                    request.FilePath,
                    request.IsFromReconciler);
            }

            // The USN read from the same open handle records which change journal state this job
            // reflects.
            job.Usn = _fileOperationWrapper.GetUsn(handle).Usn;

            return Task.FromResult(new Job[] { job });
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            _logger.LogDebug("Failed to create an upload job for the file. File `{Path}` was not found.",
                request.FilePath);
            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Win32Exception e) when (e.IsSharingViolation())
        {
            _logger.LogError(e,
                "Failed to create a rename job for the file, as the file is in use.");
            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to create a rename job.", true);
            return Task.FromResult(Array.Empty<Job>());
        }
    }
}
