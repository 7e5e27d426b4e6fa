/*
 * Refreshes the local placeholder of a file or directory after a rename or upload in the cloud
 * succeeds, either by updating an existing placeholder or by converting the item into one. Both
 * public overloads lead into one private method. Uploads pass the size and current basic file info
 * as metadata; renames pass none. Errors are logged or reported as warnings and never rethrown.
 */
namespace EvriLix.JobsModule;

using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

internal sealed class JobPlaceholderUpdater : IJobPlaceholderUpdater
{
    private readonly ILogger<JobPlaceholderUpdater> _logger;
    private readonly IExceptionHandler<JobPlaceholderUpdater> _exceptionHandler;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public JobPlaceholderUpdater(
        ILogger<JobPlaceholderUpdater> logger,
        IExceptionHandler<JobPlaceholderUpdater> exceptionHandler,
        ICloudFilterApi cloudFilterApi,
        IFileOperationWrapper fileOperationWrapper)
    {
        this._logger = logger;
        this._exceptionHandler = exceptionHandler;
        this._cloudFilterApi = cloudFilterApi;
        this._fileOperationWrapper = fileOperationWrapper;
    }

    public void UpdatePlaceholder(RenameJob renameJob)
        => this.UpdatePlaceholder(renameJob, null);

    public void UpdatePlaceholder(UploadJob uploadJob)
    {
        CfFsMetadata metadata = new()
        { FileSize = uploadJob.Size, FileInfo = FileBasicInfo.Current,
        };
        this.UpdatePlaceholder(uploadJob, metadata);
    }

    /// <summary>
    /// For files, an exclusive lock is taken on the opened handle during the update and released in
    /// finally; directories skip the lock.
    /// </summary>
    private void UpdatePlaceholder(IJobForExistingFile job, CfFsMetadata? fsMetadata)
    {
        IDisposable? disposable = null;

        try
        {
            this._logger.LogDebug("{method} processing {file}, `{path}`", "UpdatePlaceholder", job.FileId, job.Path);
            using SafeHandle handle = this._fileOperationWrapper.OpenReadHandle(job.Path, FileShare.ReadWrite);

            if (job.IsFile)
            {
                disposable = this._fileOperationWrapper.LockExclusive(handle);
            }

            // Directories are always marked in sync, while a file is marked only if its current
            // USN equals the job's. For example, a job Usn of 500 against a disk Usn of 512 means
            // the file changed since, so it is left not in sync.
            bool markInSync = !job.IsFile || (this._fileOperationWrapper.GetUsn(handle).Usn == job.Usn);

            FileIdentity fileIdentity = new()
            {
                ModTime = job.ModTime,
                Id = job.FileId,
                LockerId = job.LockerId,
            };

            // An existing placeholder gets its identity, metadata and sync flag updated; otherwise
            // the item is converted using the same identity and sync choice.
            if (this._cloudFilterApi.HasCloudTag(job.Path))
            {
                PlaceholderUpdateData<FileIdentity> updateData = new()
                {
                    FileIdentity = fileIdentity,
                    UpdateFlags = markInSync ? CfUpdateFlags.UpdateMarkInSync : CfUpdateFlags.UpdateNone,
                    FileMetadata = fsMetadata,
                };
                this._cloudFilterApi.UpdatePlaceholder(handle, updateData);
            }
            else
            {
                this._cloudFilterApi.ConvertToPlaceholder(handle, fileIdentity, markInSync);
            }
        }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException)
        {
            // A file or directory that disappeared after the cloud operation is only logged here
            // rather than passed to the exception handler.
            this._logger.LogWarning(exception, "Failed to update the placeholder file after successful cloud operation, as file doesn't exist anymore.");
        }
        catch (Exception exception)
        {
            this._exceptionHandler.HandleAsWarning(exception, "Failed to update the placeholder file after successful cloud operation.");
        }
        finally
        {
            disposable?.Dispose();
        }
    }
}
