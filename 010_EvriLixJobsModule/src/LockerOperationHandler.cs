/*
 * Creates jobs for lockers, which are the items directly at root level that the handler factory
 * routes here. CreateJobs holds a shared read handle on the item for non-delete operations and
 * then dispatches on the operation type. CREATE gives a locker create job, RENAME gives a locker
 * rename job (or a create job when the item carries no cloud tag), and DELETE gives a locker
 * delete job only after several checks. Any other operation type, and every failure, produces an
 * empty array.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class LockerOperationHandler : IFileOperationRequestHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ILogger<LockerOperationHandler> _logger;
    private readonly IExceptionHandler<LockerOperationHandler> _exceptionHandler;
    private readonly IJobFactory _jobFactory;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public LockerOperationHandler(
        ICloudFilterApi cloudFilterApi,
        IFileTreeManager fileTreeManager,
        ILogger<LockerOperationHandler> logger,
        IExceptionHandler<LockerOperationHandler> exceptionHandler,
        IJobFactory jobFactory,
        ISyncRootPathProvider syncRootPathProvider,
        IFileOperationWrapper fileOperationWrapper
    )
    {
        _cloudFilterApi = cloudFilterApi;
        _fileTreeManager = fileTreeManager;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _jobFactory = jobFactory;
        _syncRootPathProvider = syncRootPathProvider;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        try
        {
            // Like the handler factory, a delete gets no handle. For the other operations a
            // missing or in-use item surfaces as the exceptions caught below.
            using var _ = request.OperationType != FileOperation.DELETE
                ? _fileOperationWrapper.OpenReadHandle(request.FilePath, FileShare.ReadWrite)
                : null;

            return request.OperationType switch
            {
                FileOperation.DELETE => CreateLockerDeleteJob(request, allRequests) is { } deleteJob
                    ? Task.FromResult(new Job[] { deleteJob })
                    : Task.FromResult(Array.Empty<Job>()),
                FileOperation.RENAME => Task.FromResult(new Job[] { CreateLockerRenameJob(request) }),
                FileOperation.CREATE => Task.FromResult(new Job[] { CreateLockerCreateJob(request) }),
                _ => Task.FromResult(Array.Empty<Job>())
            };
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            _logger.LogDebug("File not found when trying to resolve a file operation request handler.");
            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Win32Exception e) when (e.IsSharingViolation())
        {
            _logger.LogError(e,
                "Failed to resolve a handler for the file, as the file is in use.");
            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, $"Failed to create locker jobs. Request type: {request.OperationType}", true);
            return Task.FromResult(Array.Empty<Job>());
        }
    }

    /// <summary>
    /// Reuses the locker id from the placeholder's identity when the folder already is one. When
    /// the placeholder info is null, a new random Guid becomes the locker id.
    /// </summary>
    private CreateLockerJob CreateLockerCreateJob(FileOperationRequest request)
    {
        var placeholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(request.FilePath);
        var lockerId = placeholderInfo?.FileIdentity.LockerId ?? Guid.NewGuid();

        return _jobFactory.CreateLockerCreateJob(request.FilePath, lockerId);
    }

    /// <summary>
    /// A tagged folder already has an identity, so its id and locker id are read from the
    /// placeholder and only the path changes. An untagged one is handled like a new locker.
    /// </summary>
    private Job CreateLockerRenameJob(FileOperationRequest request)
    {
        if (!_cloudFilterApi.HasCloudTag(request.FilePath))
        {
            // It means the move was at least started from outside a locker.
            return CreateLockerCreateJob(request);
        }

        var search = _cloudFilterApi.GetBasicPlaceholderInfo(request.FilePath);
        return _jobFactory.CreateLockerRenameJob(
            search.FileIdentity.Id,
            search.FileIdentity.LockerId,
            request.FilePath
        );
    }

    /// <summary>
    /// Returns null, after logging a warning, when the path is not in the tree, when the node is
    /// not a locker root (its Id differs from its LockerId), or when the batch shows a folder
    /// merged into it. Only then is a delete job created.
    /// </summary>
    private DeleteLockerJob CreateLockerDeleteJob(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        var treePath = _syncRootPathProvider.ToTreePath(request.FilePath);

        if (!_fileTreeManager.TryGetNodeWithPath(treePath, out var node))
        {
            _logger.LogWarning("Locker directory was not found in the file tree, skipping delete job creation.");
            return null;
        }

        if (node.Id != node.LockerId)
        {
            _logger.LogWarning("Processed node is not a locker. Id and LockerId fields are different.");
            return null;
        }

        if (allRequests.Any(r => r.OperationType == FileOperation.METADATA_UPDATE
                && r.OldFilePath.IsSubdirectoryOf(request.FilePath)))
        {
            _logger.LogWarning("Directory was probably merged, skipping delete job creation.");
            return null;
        }

        return _jobFactory.CreateLockerDeleteJob(node.Id, node.LockerId, request.FilePath);
    }
}
