/*
 * After a cloud operation succeeds, this brings the matching local file or folder into line as a
 * cloud-filter placeholder. Both public overloads feed one private method. The rename overload
 * passes no file-system metadata, while the upload overload passes the uploaded size and the
 * current basic file info. The private method opens the path, decides whether the item can be
 * marked in sync, then either updates an existing placeholder or converts the item into one.
 * Failures are logged as warnings and never reach the caller.
 */
using Microsoft.Extensions.Logging;

namespace EvriLix.JobsModule.Services;

using System.IO;
using Contracts;
using Models.Jobs;
using Shared.Contracts.CloudFilter;
using Shared.Contracts.Exceptions;
using Shared.Contracts.Wrappers.IO;
using Shared.Data.Models.CloudFilter;

/// <summary>
/// A stateless <see langword="class" /> containing methods responsible for updating the placeholders in the filesystem after successful job execution.
/// </summary>
internal sealed class JobPlaceholderUpdater : IJobPlaceholderUpdater
{
    private readonly ILogger<JobPlaceholderUpdater> _logger;
    private readonly IExceptionHandler<JobPlaceholderUpdater> _exceptionHandler;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public JobPlaceholderUpdater(ILogger<JobPlaceholderUpdater> logger, IExceptionHandler<JobPlaceholderUpdater> exceptionHandler, ICloudFilterApi cloudFilterApi, IFileOperationWrapper fileOperationWrapper)
    {
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public void UpdatePlaceholder(RenameJob renameJob)
    {
        UpdatePlaceholder(renameJob, null);
    }

    public void UpdatePlaceholder(UploadJob uploadJob)
    {
        UpdatePlaceholder(uploadJob, new()
        {
            FileSize = uploadJob.Size,
            FileInfo = FileBasicInfo.Current
        });
    }

    private void UpdatePlaceholder(IJobForExistingFile job, CfFsMetadata? fsMetadata)
    {
        // Declared outside the try so the finally block can release the lock on every path,
        // including when an exception is thrown.
        IDisposable? lockHandle = null;

        try
        {
            _logger.LogDebug("{method} processing {file}, `{path}`", nameof(UpdatePlaceholder), job.FileId, job.Path);

            // The handle is opened for reading and allows other processes to read and write the
            // file.
            using var handle = _fileOperationWrapper.OpenReadHandle(job.Path, FileShare.ReadWrite);

            if (job.IsFile)
            {
                // Folders are never locked; only files take the exclusive lock.
                lockHandle = _fileOperationWrapper.LockExclusive(handle);
            }

            // Folders always count as in sync. A file counts as in sync only when its current USN
            // equals the USN recorded on the job, so a file changed after the job captured it is
            // updated without being marked in sync.
            var isInSync = !job.IsFile || _fileOperationWrapper.GetUsn(handle).Usn == job.Usn;
            var fileIdentity = new FileIdentity
            {
                ModTime = job.ModTime,
                Id = job.FileId,
                LockerId = job.LockerId
            };

            // Items that already carry a cloud tag are updated in place; any other item is
            // converted into a placeholder.
            if (_cloudFilterApi.HasCloudTag(job.Path))
            {  
                _cloudFilterApi.UpdatePlaceholder(handle, new()
                {
                    FileIdentity = fileIdentity,
                    UpdateFlags = isInSync
                        ? CfUpdateFlags.MarkInSync
                        : CfUpdateFlags.None,
                    FileMetadata = fsMetadata
                });
            }
            else
            {
                _cloudFilterApi.ConvertToPlaceholder(handle, fileIdentity, isInSync);
            }
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            // A missing file or folder only produces a warning, since the item was removed after
            // the cloud operation succeeded.
            _logger.LogWarning(e, "Failed to update the placeholder file after successful cloud operation, as file doesn't exist anymore.");
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e, "Failed to update the placeholder file after successful cloud operation.");
        }
        finally
        {
            lockHandle?.Dispose();
        }
    }
}
