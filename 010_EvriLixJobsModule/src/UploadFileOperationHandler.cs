/*
 * Turns one file-operation request into upload jobs for the path it names. CreateJobs skips cloud
 * placeholders that are already in sync and resolves the locker node for the path's tree location.
 * It then builds a single job for a file, or a directory job followed by jobs for the directory's
 * contents. The wider batch of requests is consulted only for directories, to detect a move in
 * progress. Work runs synchronously and the result is wrapped in a completed task; each caught
 * failure is logged and becomes an empty job array.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class UploadFileOperationHandler : IFileOperationRequestHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IFileTraverser _fileTraverser;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly IJobFactory _jobFactory;
    private readonly ILogger<UploadFileOperationHandler> _logger;
    private readonly IExceptionHandler<UploadFileOperationHandler> _exceptionHandler;
    private readonly ISyncRootPathProvider _syncRootPathProvider;

    public UploadFileOperationHandler(
        IFileTreeManager fileTreeManager,
        ISyncRootPathProvider syncRootPathProvider,
        ILogger<UploadFileOperationHandler> logger,
        IExceptionHandler<UploadFileOperationHandler> exceptionHandler,
        IFileOperationWrapper fileOperationWrapper,
        IJobFactory jobFactory,
        IFileTraverser fileTraverser,
        ICloudFilterApi cloudFilterApi)
    {
        _fileTreeManager = fileTreeManager;
        _syncRootPathProvider = syncRootPathProvider;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _fileOperationWrapper = fileOperationWrapper;
        _jobFactory = jobFactory;
        _fileTraverser = fileTraverser;
        _cloudFilterApi = cloudFilterApi;
    }

    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        try
        {
            // The handle stays open for the whole method and is what placeholder info is read
            // from; FileShare.ReadWrite lets other readers and writers keep the file open
            // meanwhile.
            using var fileHandle =
                _fileOperationWrapper.OpenReadHandle(request.FilePath, FileShare.ReadWrite);

            if (_cloudFilterApi.HasCloudTag(request.FilePath))
            {
                var placeholderState =
                    _cloudFilterApi.GetBasicPlaceholderInfo(fileHandle);

                // A null placeholder result or any state other than InSync falls through, and the
                // file is uploaded.
                if (placeholderState?.InSyncState == FileInSyncState.InSync)
                {
                    _logger.LogDebug("The file contents are in-sync.");
                    return Task.FromResult(Array.Empty<Job>());
                }
            }

            var treePath = _syncRootPathProvider.ToTreePath(request.FilePath);

            // Without a locker node there is no LockerId to give the job, so nothing is created.
            if (!_fileTreeManager.TryGetLockerNode(treePath, out var lockerNode))
            {
                _logger.LogWarning("Failed to create the upload job. Locker node was not found.");
                return Task.FromResult(Array.Empty<Job>());
            }

            // The file check comes before the directory check; a path that is neither yields no
            // jobs.
            if (_fileOperationWrapper.FileExists(request.FilePath))
            {
                return Task.FromResult<Job[]>(HandleUploadForAFile(request, lockerNode));
            }

            if (_fileOperationWrapper.DirectoryExists(request.FilePath))
            {
                return Task.FromResult<Job[]>(HandleUploadForADirectory(request, allRequests, lockerNode));
            }

            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            _logger.LogDebug("Failed to create an upload job for the file. File `{Path}` was not found.", request.FilePath);
            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Win32Exception ex) when (ExceptionHelper.IsSharingViolation(ex))
        {
            // A file locked by another process produces no job for this request and is not passed
            // to the exception handler.
            _logger.LogError(ex, "Failed to create an upload job for the file, as the file is in use.");
            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Exception ex)
        {
            // Also catches failures while traversing directory children, because the lazy child
            // sequence is materialised by ToArray inside this try.
            _exceptionHandler.HandleAsError(ex, "Failed to create an upload job for the file.");
            return Task.FromResult(Array.Empty<Job>());
        }
    }

    private UploadJob[] HandleUploadForAFile(FileOperationRequest request, FileTreeDirectory lockerNode)
    {
        // Looks up the node currently at this path so the job keeps its tree Id and records the
        // previous object and thumbnail ids; with no former file node, both former ids are null
        // and a fresh Id is generated.
        var formerFileNode = GetFormerFileTreeNode(request);
        var formerFileTreeId = formerFileNode?.Id;

        // The fourth argument is true for files, matching how children pass !IsDirectory.
        var uploadJob = _jobFactory.CreateUploadJob(
            formerFileTreeId ?? Guid.NewGuid(),
            lockerNode.LockerId,
            request.FilePath,
            true,
            request.IsFromReconciler);
        uploadJob.FormerObjectId = formerFileNode?.Url;
        uploadJob.ThumbnailUploadData.FormerObjectId = formerFileNode?.ThumbnailMetadata?.Url;

        return [uploadJob];
    }

    private FileTreeFile? GetFormerFileTreeNode(FileOperationRequest request)
    {
        var formerFileTreePath = _syncRootPathProvider.ToTreePath(request.FilePath);
        // The bool result is ignored; a missing node and a directory node at the path both give
        // null through the as cast.
        _fileTreeManager.TryGetNodeWithPath(formerFileTreePath, out var node);
        return node as FileTreeFile;
    }

    private UploadJob[] HandleUploadForADirectory(
        FileOperationRequest request,
        FileOperationRequest[] allRequests,
        FileTreeDirectory lockerNode)
    {
        // True when the batch holds a Deleted or Renamed request for a path that IsSubdirectoryOf
        // reports as under this directory, the directory itself excluded; a deleted a\b alongside
        // this request for a makes it true.
        var isMovingDirectory = allRequests.Where(r => r.OperationType is FileOperation.Deleted or FileOperation.Renamed)
        .Any(a => !a.FilePath.Equals(request.FilePath) && a.FilePath.IsSubdirectoryOf(request.FilePath));
        var dirUploadJob = _jobFactory.CreateUploadJob(
            Guid.NewGuid(),
            lockerNode.LockerId,
            request.FilePath,
            false,
            request.IsFromReconciler);

        // In that case the contents are not traversed, and only the directory job is returned.
        if (isMovingDirectory)
        {
            return [dirUploadJob];
        }

        // Prepend puts the directory job ahead of its children in the returned array.
        return CreateUploadJobsForChildren(request.FilePath, lockerNode.LockerId, request.IsFromReconciler)
            .Prepend(dirUploadJob)
            .ToArray();
    }

    private IEnumerable<UploadJob> CreateUploadJobsForChildren(
        string directoryPath,
        Guid lockerId,
        bool isFromReconciler)
    {
        // Lazy: items are traversed only when the caller enumerates the sequence, here through
        // ToArray.
        foreach (var child in _fileTraverser.TraverseItems(directoryPath, true, true))
        {
            // Each child gets a new Id and the directory's locker, with no lookup of a former
            // node, unlike the single-file path.
            var childUploadJob = _jobFactory.CreateUploadJob(
                Guid.NewGuid(),
                lockerId,
                child.Path,
                !child.IsDirectory,
                isFromReconciler);

            yield return childUploadJob;
        }
    }
}
