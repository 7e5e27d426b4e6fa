/*
 * Carries out a prepared update job against the remote service and records the outcome on the job
 * instead of throwing. Update first rejects changed files over a size cap, then returns early when
 * nothing changed, moved or was renamed. Otherwise it calls UpdateNode, which builds the upload
 * content through GetContent, starts either a mounted-share update or a journal update, and
 * registers the job with the jobs writer once its progress source is known. Failure paths set
 * Failure, cancel the job or hand off to the service's error handler, so callers inspect Failure,
 * IsCancelled and UpdatedNode afterward.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class FileUpdateService : IFileUpdateService
{
    private readonly IRalveRiaJournalNodeOperations _ralveRiaJournalNodeOperations;
    private readonly IRalveRiaShareOperations _ralveRiaShareOperations;
    private readonly IJobsWriterV4 _jobsWriter;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IThumbnailGenerator _thumbnailGenerator;
    private readonly ILogger<FileUpdateService> _logger;
    private readonly IJournalEntriesTracer _journalTracer;
    private readonly IDebugDelayService _debugDelayService;

    public FileUpdateService(
        IRalveRiaJournalNodeOperations ralveRiaJournalNodeOperations,
        IRalveRiaShareOperations ralveRiaShareOperations,
        IJobsWriterV4 jobsWriter,
        IPathHashConverter pathHashConverter,
        IThumbnailGenerator thumbnailGenerator,
        ILogger<FileUpdateService> logger,
        IJournalEntriesTracer journalTracer,
        IDebugDelayService debugDelayService)
    {
        _ralveRiaJournalNodeOperations = ralveRiaJournalNodeOperations;
        _ralveRiaShareOperations = ralveRiaShareOperations;
        _jobsWriter = jobsWriter;
        _pathHashConverter = pathHashConverter;
        _thumbnailGenerator = thumbnailGenerator;
        _logger = logger;
        _journalTracer = journalTracer;
        _debugDelayService = debugDelayService;
    }

    public async Task Update(UpdateJobV4 updateJob, SafeFileHandle fileHandle)
    {
        var hashedPath = _pathHashConverter.GetHashedPath(updateJob.FileSystemPath);

        // Reject oversize content before any upload is started.
        if (updateJob is { IsFile: true, IsContentChanged: true, Size: > 10737418240L })
        {
            _logger.LogWarning(
                "Update of `{Path}` rejected: size {Size} exceeds {Limit} byte cap. JournalId: `{JournalId}`. Sequence: `{Sequence}`",
                hashedPath, updateJob.Size, 10737418240L, updateJob.Node.Reference.JournalId, updateJob.Node.Reference.Sequence);
            updateJob.Failure = new DataReaderSizeExceededException(
                "File exceeds 10 GB upload size limit");
            // The rejected job is still handed to the writer so its failure is recorded;
            // UpdatedNode stays unset.
            _jobsWriter.AddJob(updateJob);
            return;
        }

        try
        {
            _logger.LogInformation(
                "Starting the update job for `{Path}`. IsContentChanged: {IsContentChanged}, IsMove: {IsMove}, IsRename: {IsRename}",
                hashedPath,
                updateJob.IsContentChanged,
                updateJob.IsMove,
                updateJob.IsRename);

            if (!updateJob.IsContentChanged && !updateJob.IsMove && !updateJob.IsRename)
            {
                _logger.LogInformation(
                    "Nothing to change for the file `{Path}`. JournalId: `{JournalId}`. Sequence: `{Sequence}`",
                    hashedPath,
                    updateJob.Node.Reference.JournalId,
                    updateJob.Node.Reference.Sequence);
                // The existing node is reused as the result, and on this path the job is not added
                // to the writer.
                updateJob.UpdatedNode = updateJob.Node;
                return;
            }

            updateJob.UpdatedNode = await UpdateNode(updateJob, fileHandle);
        }
        catch (InvalidFileHandleException)
        {
            // Cancelling the job instead of setting Failure means the caller sees this case
            // through IsCancelled.
            await updateJob.Cancel();
            _logger.LogWarning(
                "File update job for `{Path}` has been canceled by oplock handle. JournalId: `{JournalId}`. Sequence: `{Sequence}`",
                hashedPath,
                updateJob.Node.Reference.JournalId,
                updateJob.Node.Reference.Sequence);
        }
        catch (RalveRiaException ex) when (RalveRiaErrorHandler.CanHandle(ex))
        {
            await RalveRiaErrorHandler.HandleAsync(ex, updateJob, _logger, hashedPath, "update");
        }
        catch (Exception ex) when (ExceptionHelper.IsCancellationException(ex, updateJob.CancellationToken))
        {
            // Cancellation tied to the job's own token is recorded as a failure but logged only at
            // debug level.
            updateJob.Failure = ex;
            _logger.LogDebug(
                "File update job for `{Path}` has been canceled. JournalId: `{JournalId}`. Sequence: `{Sequence}`",
                hashedPath,
                updateJob.Node.Reference.JournalId,
                updateJob.Node.Reference.Sequence);
        }
        catch (Exception ex)
        {
            updateJob.Failure = ex;
            _logger.LogWarning(
                "Failed to update `{Path}`: {FailureType}. JournalId: `{JournalId}`. Sequence: `{Sequence}`",
                hashedPath,
                ex.GetType().Name,
                updateJob.Node.Reference.JournalId,
                updateJob.Node.Reference.Sequence);
        }
    }

    private async Task<Node> UpdateNode(UpdateJobV4 updateJob, SafeFileHandle fileHandle)
    {
        // The content is built outside the try, so if GetContent throws there is nothing for the
        // finally block to dispose.
        var fileContent = await GetContent(updateJob, fileHandle);
        try
        {
            // A destination is passed only for moves or renames; a plain content change sends
            // null.
            var destination = updateJob is { IsMove: true } or { IsRename: true } ? updateJob.NodeDestination : null;

            // Jobs whose node has a mounted root go through the share operations, and all others
            // go through the journal node operations. Both branches follow the same order: delay
            // hook, start the operation, publish progress, register the job, delay hook, await the
            // result.
            if (updateJob.MountedRoot is { } mountedRoot)
            {
                await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeUpload, updateJob.CancellationToken).ConfigureAwait(false);
                var mountOperation = _ralveRiaShareOperations.UpdateMountedNode(
                    updateJob.Node.Reference, mountedRoot, destination, fileContent, updateJob.CancellationToken);
                // Progress is set before AddJob so the writer receives a job that can already
                // report progress, and the job is registered before the operation is awaited.
                updateJob.ProgressObservable = mountOperation.Progress;
                _jobsWriter.AddJob(updateJob);
                await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeFetch, updateJob.CancellationToken).ConfigureAwait(false);
                return await mountOperation.Operation();
            }
            else
            {
                await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeUpload, updateJob.CancellationToken).ConfigureAwait(false);
                var ralveRiaOperation = _ralveRiaJournalNodeOperations.UpdateNode(
                    updateJob.Node.Reference, destination, fileContent, updateJob.CancellationToken);
                updateJob.ProgressObservable = ralveRiaOperation.Progress;
                _jobsWriter.AddJob(updateJob);
                await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeFetch, updateJob.CancellationToken).ConfigureAwait(false);
                return await ralveRiaOperation.Operation();
            }
        }
        finally
        {
            // fileContent is null for directories and for unchanged content; otherwise it is
            // disposed after the remote operation finishes or fails.
            if (fileContent is not null)
            {
                await fileContent.DisposeAsync();
            }
        }
    }

    private async Task<FileContent?> GetContent(UpdateJobV4 updateJob, SafeFileHandle fileHandle)
    {
        // Only a file with changed content gets an upload body; returning null means the update
        // call receives no content.
        if (!updateJob.IsContentChanged || !updateJob.IsFile)
        {
            return null;
        }

        // Reads through the same handle that preparation hashed and that the caller keeps open,
        // together with the job's FileId and Usn.
        return await RemoteJobHelpers.CreateFileContent(
            fileHandle,
            _journalTracer,
            updateJob.FileId,
            updateJob.Usn,
            _thumbnailGenerator,
            updateJob.FileSystemPath,
            _pathHashConverter,
            _logger);
    }
}
