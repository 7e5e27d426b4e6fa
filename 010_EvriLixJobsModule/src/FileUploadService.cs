/*
 * Uploads one prepared job. Files over a size cap are rejected up front; otherwise content is
 * built from the open handle (files only), the remote node add is started, the job is registered
 * with its progress, and the created node is awaited. Failures are never rethrown: they are
 * recorded on the job as Failure or as a cancel, so callers must inspect the job afterwards, as
 * UploadJobProcessor does.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal class FileUploadService : IFileUploadService
{
	private const long BytesPerGigabyte = 1024L * 1024 * 1024;
	/// <summary>
	/// 10 × 1,073,741,824 = 10,737,418,240 bytes; the rejection message divides back by
	/// BytesPerGigabyte to print 10.
	/// </summary>
	private const long MaxUploadSizeBytes = 10 * BytesPerGigabyte;

	private readonly IThumbnailGenerator _thumbnailGenerator;
	private readonly IRalveRiaJournalNodeOperations _ralveRiaJournalNodeOperations;
	private readonly IJobsWriterV4 _jobsWriter;
	private readonly ILogger<FileUploadService> _logger;
	private readonly IPathHashConverter _pathHashConverter;
	private readonly IJournalEntriesTracer _journalTracer;
	private readonly IDebugDelayService _debugDelayService;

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
		// Logs carry this hashed form rather than the raw file-system path.
		string? hashedPath = _pathHashConverter.GetHashedPath(uploadJob.FileSystemPath);

		// Only files are checked, and the test is strict, so a file of exactly 10,737,418,240
		// bytes still uploads.
		if (uploadJob.IsFile && uploadJob.Size > MaxUploadSizeBytes)
		{
			_logger.LogWarning(
				"Upload of `{Path}` rejected: size {Size} exceeds {Limit} byte cap. " +
				"Journal={Journal}, parent={Parent}",
				hashedPath,
				uploadJob.Size,
				MaxUploadSizeBytes,
				uploadJob.NodeDestination.JournalId,
				uploadJob.NodeDestination.ParentId);
			uploadJob.Failure = new DataReaderSizeExceededException(
				$"File exceeds {MaxUploadSizeBytes / BytesPerGigabyte} GB upload size limit");
			// The job is still handed to the writer so the rejection shows up as a failed job, and
			// nothing is read from the handle.
			_jobsWriter.AddJob(uploadJob);
			return;
		}

		try
		{
			_logger.LogInformation(
				"Starting the upload job for `{FileId}` → journal={Journal}, parent={Parent}, name=`{Name}`",
				uploadJob.FileId,
				uploadJob.NodeDestination.JournalId,
				uploadJob.NodeDestination.ParentId,
				_pathHashConverter.GetHashedPath(uploadJob.NodeDestination.Name));
			// For a folder this is null; await using on null skips disposal, so one path serves
			// both.
			var content = await GetContent(uploadJob, handle);

			await using (content)
			{
				await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeNodeAdd, uploadJob.CancellationToken)
					.ConfigureAwait(false);
				var ralveRiaOperation = _ralveRiaJournalNodeOperations.AddNode(
					uploadJob.NodeDestination,
					content,
					uploadJob.CancellationToken);

				// Progress is attached before AddJob so the writer sees it, and the job is
				// registered before the operation's result is awaited.
				uploadJob.ProgressObservable = ralveRiaOperation.Progress;
				_jobsWriter.AddJob(uploadJob);

				await _debugDelayService.DelayAsync(DebugDelayPoint.AfterNodeAddInvoked, uploadJob.CancellationToken)
					.ConfigureAwait(false);
				// CreatedNode is set only when the operation completes, and the content is not
				// disposed before then because the await sits inside the using block.
				uploadJob.CreatedNode = await ralveRiaOperation.Operation();
			}
		}
		catch (InvalidFileHandleException)
		{
			// A handle invalidated during the upload cancels the job instead of setting Failure.
			await uploadJob.Cancel();
			_logger.LogWarning(
				"File upload job for `{Path}` has been canceled by oplock handle. Journal={Journal}, parent={Parent}",
				hashedPath,
				uploadJob.NodeDestination.JournalId,
				uploadJob.NodeDestination.ParentId);
		}
		catch (RalveRiaException ex) when (RalveRiaErrorHandler.CanHandle(ex))
		{
			await RalveRiaErrorHandler.HandleAsync(ex, uploadJob, _logger, hashedPath, "upload");
		}
		catch (Exception ex) when (ExceptionHelper.IsCancellationException(ex, uploadJob.CancellationToken))
		{
			// Cancellation tied to the job's token is stored as Failure but logged only at debug
			// level.
			uploadJob.Failure = ex;
			_logger.LogDebug("File upload job for `{Path}` has been canceled", hashedPath);
		}
		catch (Exception ex)
		{
			uploadJob.Failure = ex;
			_logger.LogWarning(
				"Failed to upload `{Path}`: {FailureType}. Journal={Journal}, parent={Parent}",
				hashedPath,
				ex.GetType().Name,
				uploadJob.NodeDestination.JournalId,
				uploadJob.NodeDestination.ParentId);
		}
	}

	private async Task<FileContent?> GetContent(UploadJobV4 uploadJob, SafeFileHandle handle)
	{
		if (!uploadJob.IsFile)
		{
			return null;
		}

		return await RemoteJobHelpers.CreateFileContent(
			handle,
			_journalTracer,
			uploadJob.FileId,
			uploadJob.Usn,
			_thumbnailGenerator,
			uploadJob.FileSystemPath,
			_pathHashConverter,
			_logger);
	}
}
