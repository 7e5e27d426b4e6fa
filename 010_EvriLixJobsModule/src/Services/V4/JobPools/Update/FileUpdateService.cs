/*
 * Uploads one prepared update job to the remote service and records the outcome on the job instead
 * of throwing. Update first enforces a size cap on changed file content, then either re-reads the
 * current node when nothing changed, or calls UpdateNode. UpdateNode builds the upload content
 * through GetContent and picks the mounted-share or journal operation. Progress is attached to the
 * job and the job is handed to the jobs writer before the operation is awaited. Exceptions are
 * sorted into cancellation, handled remote errors or a stored Failure that the caller inspects
 * afterwards.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule.Services.V4.JobPools.Update;

internal class FileUpdateService(
        IRalveRiaJournalNodeOperations ralveRiaJournalNodeOperations,
        IRalveRiaShareOperations ralveRiaShareOperations,
        IJobsWriterV4 jobsWriter,
        IPathHashConverter pathHashConverter,
        IThumbnailGenerator thumbnailGenerator,
        ILogger<FileUpdateService> logger,
        IJournalEntriesTracer journalTracer,
    IDebugDelayService debugDelayService) : IFileUpdateService
{
    /// <summary>
    /// 10 × 1024³ = 10,737,418,240 bytes; the failure message divides by 1024³ again and so reads
    /// "10 GB".
    /// </summary>
    private const long MaxUploadSizeBytes = 10L * 1024 * 1024 * 1024;

    public async Task Update(UpdateJobV4 updateJob, SafeFileHandle fileHandle)
    {
        var hashedPath = pathHashConverter.GetHashedPath(updateJob.FileSystemPath);

        // The cap applies only to changed file content, so a move or rename of a larger file still
        // goes through.
        if(updateJob.IsFile && updateJob.IsContentChanged && updateJob.Size > MaxUploadSizeBytes)
        {
            logger.LogWarning("Update of `{Path}` rejected: size {Size} exceeds {Limit} byte cap. JournalId: `{JournalId}`. Sequence: `{Sequence}`",
                hashedPath, updateJob.Size, MaxUploadSizeBytes, updateJob.Reference.JournalId, updateJob.Reference.Sequence);
            // Failure is set before AddJob so the writer receives an already failed job; the
            // caller learns of the rejection from Failure, not from an exception.
            updateJob.Failure = new DataReaderSizeExceededException($"File exceeds {MaxUploadSizeBytes / (1024L * 1024 * 1024)} GB upload size limit");
            jobsWriter.AddJob(updateJob);
            return;
        }

        try
        {
            logger.LogInformation("Starting the update job for `{Path}`. IsContentChanged: {IsContentChanged}, IsMove: {IsMove}, IsRename: {IsRename}", 
                hashedPath,
                updateJob.IsContentChanged,
                updateJob.IsMove,
                updateJob.IsRename);

            // All three flags false means no upload is needed, but the node is still fetched so
            // the caller gets an UpdatedNode.
            if(updateJob is { IsContentChanged: false, IsMove: false, IsRename: false })
            {
                logger.LogInformation("Nothing to change for the file `{Path}`. JournalId: `{JournalId}`. Sequence: `{Sequence}`", hashedPath, updateJob.Reference.JournalId, updateJob.Reference.Sequence);

                var node = await ralveRiaJournalNodeOperations.TraceNodeRaw(updateJob.Reference.JournalId, updateJob.NodeId, CancellationToken.None).Operation.Invoke().ConfigureAwait(false);
                updateJob.UpdatedNode = node.Node;
                return;
            }

            // Exceptions from the upload propagate here and are sorted by the catch clauses below,
            // in order.
            updateJob.UpdatedNode = await UpdateNode(updateJob, fileHandle);
        }
        catch (InvalidFileHandleException)
        {
            // The log message ties this exception to an oplock on the file handle, so the job is
            // cancelled rather than given a Failure.
            await updateJob.Cancel();

            logger.LogWarning("File update job for `{Path}` has been canceled by oplock handle. JournalId: `{JournalId}`. Sequence: `{Sequence}`", hashedPath, updateJob.Reference.JournalId, updateJob.Reference.Sequence);
        }
        catch (RalveRiaException ex) when (RalveRiaErrorHandler.CanHandle(ex))
        {
            // The when filter lets errors the handler cannot process fall through to the
            // cancellation and general catches below.
            await RalveRiaErrorHandler.HandleAsync(ex, updateJob, logger, hashedPath, "update");
        }
        catch (Exception e) when (e.IsCancellationException(updateJob.CancellationToken))
        {
            // Cancellation is stored as a Failure too, but logged only at debug level, unlike
            // other errors.
            updateJob.Failure = e;

            logger.LogDebug("File update job for `{Path}` has been canceled. JournalId: `{JournalId}`. Sequence: `{Sequence}`", hashedPath, updateJob.Reference.JournalId, updateJob.Reference.Sequence);
        }
        catch (Exception e)
        {
            updateJob.Failure = e;

            logger.LogWarning("Failed to update `{Path}`: {FailureType}. JournalId: `{JournalId}`. Sequence: `{Sequence}`", hashedPath, e.GetType().Name, updateJob.Reference.JournalId, updateJob.Reference.Sequence);
        }
    }

    private async Task<Node> UpdateNode(UpdateJobV4 updateJob, SafeFileHandle fileHandle)
    {
        // GetContent may return null for folders or metadata-only changes; await using then has
        // nothing to dispose, and the operations receive null content.
        await using var fileContent = await GetContent(updateJob, fileHandle);
        
        if (updateJob.MountedRoot != null)
        {
            var mountedNodeOperation = ralveRiaShareOperations.UpdateMountedNode(
                updateJob.Reference,
                updateJob.MountedRoot,
                updateJob.NodeDestination,
                fileContent,
                updateJob.CancellationToken);
            
            // Progress is published before AddJob, so the writer already has the observable when
            // the upload starts on Invoke.
            updateJob.ProgressObservable = mountedNodeOperation.Progress;
            jobsWriter.AddJob(updateJob);
            
            return await mountedNodeOperation.Operation.Invoke();
        }
        
        // This debug delay point is reached only on the journal path, not for mounted roots.
        await debugDelayService.DelayAsync(DebugDelayPoint.AfterValidation, updateJob.CancellationToken).ConfigureAwait(false);

        var nodeOperation = ralveRiaJournalNodeOperations.UpdateNode(
            updateJob.Reference,
            updateJob.NodeDestination,
            fileContent,
            updateJob.CancellationToken);

        updateJob.ProgressObservable = nodeOperation.Progress;
        jobsWriter.AddJob(updateJob);

        return await nodeOperation.Operation.Invoke();
    }

    private async Task<FileContent?> GetContent(UpdateJobV4 updateJob, SafeFileHandle fileHandle)
    {
        // Content is read only for a file whose content changed; every other case uploads metadata
        // only.
        if (!updateJob.IsContentChanged || !updateJob.IsFile)
            return null;

        return await RemoteJobHelpers.CreateFileContent(
            fileHandle,
            journalTracer,
            updateJob.FileId,
            updateJob.Usn,
            thumbnailGenerator,
            updateJob.FileSystemPath,
            pathHashConverter,
            logger);
    }
}
