/*
 * Sends one prepared upload job to the server and records the outcome on the job itself. An
 * oversized file is rejected before any I/O. Otherwise the content stream is built for files only,
 * AddNode is started, the job is registered with the jobs writer together with the operation's
 * progress, and the awaited result is stored in CreatedNode. Errors raised inside the upload are
 * recorded in the job's Failure field or as a cancellation instead of being thrown, so the caller
 * inspects the job afterwards.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.JobsModule.Models.Jobs.V4;

namespace EvriLix.JobsModule.Services.V4.JobPools.Upload;

internal class FileUploadService : IFileUploadService
{
    private readonly IThumbnailGenerator _thumbnailGenerator;
    private readonly IRalveRiaJournalNodeOperations _ralveRiaJournalNodeOperations;
    private readonly IJobsWriterV4 _jobsWriter;
    private readonly ILogger<FileUploadService> _logger;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IJournalEntriesTracer _journalTracer;
    private readonly IDebugDelayService _debugDelayService;

    // Max supported file size: 10 GB.
    private const long MaxUploadSizeBytes = 10L * 1024 * 1024 * 1024;

    public FileUploadService(
        IThumbnailGenerator thumbnailGenerator,
        IRalveRiaJournalNodeOperations ralveRiaJournalNodeOperations,
        IJobsWriterV4 jobsWriter,
        ILogger<FileUploadService> logger,
        IPathHashConverter pathHashConverter,
        IJournalEntriesTracer journalTracer,
        IDebugDelayService debugDelayService)
    {
        _thumbnailGenerator = thumbnailGenerator;
        _ralveRiaJournalNodeOperations = ralveRiaJournalNodeOperations;
        _jobsWriter = jobsWriter;
        _logger = logger;
        _pathHashConverter = pathHashConverter;
        _journalTracer = journalTracer;
        _debugDelayService = debugDelayService;
    }

    public async Task Upload(UploadJobV4 uploadJob, SafeFileHandle handle)
    {
        var path = _pathHashConverter.GetHashedPath(uploadJob.FileSystemPath);

        // Only files are capped; a directory's Size is never checked.
        if (uploadJob.IsFile && uploadJob.Size > MaxUploadSizeBytes)
        {
            _logger.LogWarning("Upload of `{Path}` rejected: size {Size} exceeds {Limit} byte cap. Journal={Journal}, parent={Parent}",
                path, uploadJob.Size, MaxUploadSizeBytes, uploadJob.NodeDestination.JournalId, uploadJob.NodeDestination.ParentId);
            // The job is still handed to the jobs writer, but it carries this failure; the message
            // divides the cap back down to 10 for display.
            uploadJob.Failure = new DataReaderSizeExceededException($"File exceeds {MaxUploadSizeBytes / (1024L * 1024 * 1024)} GB upload size limit");
            _jobsWriter.AddJob(uploadJob);
            return;
        }

        try
        {
            _logger.LogInformation("Starting the upload job for `{Path}` → journal={Journal}, parent={Parent}, name=`{Name}`",
                path, uploadJob.NodeDestination.JournalId, uploadJob.NodeDestination.ParentId,
                _pathHashConverter.GetHashedPath(uploadJob.NodeDestination.Name));
            // Built before the inner try, so if building it throws there is nothing to dispose; it
            // is null for directories.
            FileContent? content = await GetContent(uploadJob, handle);
            try
            {
                await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeAddNode, uploadJob.CancellationToken)
                    .ConfigureAwait(false);
                // AddNode returns an operation whose progress and result are used separately
                // below.
                var ralveRiaOperation = _ralveRiaJournalNodeOperations.AddNode(uploadJob.NodeDestination, content, uploadJob.CancellationToken);

                // Progress is attached before AddJob so the registered job already exposes it.
                uploadJob.ProgressObservable = ralveRiaOperation.Progress;
                _jobsWriter.AddJob(uploadJob);

                await _debugDelayService.DelayAsync(DebugDelayPoint.AfterAddNode, uploadJob.CancellationToken)
                    .ConfigureAwait(false);
                // CreatedNode is set only when the operation completes without throwing.
                uploadJob.CreatedNode = await ralveRiaOperation.Operation();
            }
            finally
            {
                // The content is disposed whether AddNode succeeds or fails.
                if (content is not null)
                {
                    await content.DisposeAsync();
                }
            }
        }
        catch (InvalidFileHandleException)
        {
            // This path cancels the job instead of setting Failure, so callers must check
            // IsCancelled as well as Failure.
            await uploadJob.Cancel();
            _logger.LogWarning("File upload job for `{Path}` has been canceled by oplock handle. Journal={Journal}, parent={Parent}",
                path, uploadJob.NodeDestination.JournalId, uploadJob.NodeDestination.ParentId);
        }
        catch (RalveRiaException ex) when (RalveRiaErrorHandler.CanHandle(ex))
        {
            // The filter lets only errors the handler accepts reach it; any others fall through to
            // the catches below.
            await RalveRiaErrorHandler.HandleAsync(ex, uploadJob, _logger, path, "upload");
        }
        // Critical: cancellation can throw other exceptions (e.g., IOException from disposed handle)
        // before throwing the expected cancellation exception. We must check cancellation token first
        // to prevent treating expected cancellation as a fatal error.
        catch (Exception ex) when (ex.IsCancellationException(uploadJob.CancellationToken))
        {
            // Recorded as a failure but logged only at debug level, because the cancellation was
            // expected.
            uploadJob.Failure = ex;
            _logger.LogDebug("File upload job for `{Path}` has been canceled", path);
        }
        catch (Exception ex)
        {
            // Any other error becomes the job's failure, and only its type name is logged.
            uploadJob.Failure = ex;
            _logger.LogWarning(
                "Failed to upload `{Path}`: {FailureType}. Journal={Journal}, parent={Parent}",
                path,
                ex.GetType().Name,
                uploadJob.NodeDestination.JournalId,
                uploadJob.NodeDestination.ParentId
            );
        }
    }

    private async Task<FileContent?> GetContent(UploadJobV4 uploadJob, SafeFileHandle handle)
    {
        if (!uploadJob.IsFile)
        {
            // Directories upload no content, so AddNode receives null.
            return null;
        }

        // The file id and USN from the job go along with the handle when the content is built.
        return await RemoteJobHelpers.CreateFileContent(
            handle, _journalTracer, uploadJob.FileId, uploadJob.Usn,
            _thumbnailGenerator, uploadJob.FileSystemPath, _pathHashConverter, _logger);
    }
}
