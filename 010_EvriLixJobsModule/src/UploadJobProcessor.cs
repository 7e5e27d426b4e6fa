/*
 * Runs one add-node request end to end: it opens a handle for the file with retries, prepares an
 * upload job, uploads it, then updates the local placeholder and builds a RemoteNodeResult. The
 * handle is held only through preparation and upload and is released before the placeholder step.
 * Once a job exists, each return path shown finalizes it first, while a failed preparation returns
 * without finalizing because no job was made. A sharing violation surfaces as a failed result, and
 * other uncaught exceptions propagate.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using OneOf;

#nullable enable

namespace EvriLix.JobsModule;

internal class UploadJobProcessor : IUploadJobProcessor
{
	private readonly IFileUploadPrepareService _fileUploadPrepareService;
	private readonly IFileUploadService _fileUploadService;
	private readonly IFinalizeJobService<UploadJobV4> _finalizeJobService;
	private readonly IJobPlaceholderUpdaterV4 _jobPlaceholderUpdater;
	private readonly ISyncRootPathProvider _syncRootPathProvider;
	private readonly ISyncBarrier _syncBarrier;
	private readonly IDebugDelayService _debugDelayService;
	private readonly ILogger<UploadJobProcessor> _logger;

	public UploadJobProcessor(
		IFileUploadPrepareService fileUploadPrepareService,
		IFileUploadService fileUploadService,
		IFinalizeJobService<UploadJobV4> finalizeJobService,
		IJobPlaceholderUpdaterV4 jobPlaceholderUpdater,
		ISyncRootPathProvider syncRootPathProvider,
		ISyncBarrier syncBarrier,
		IDebugDelayService debugDelayService,
		ILogger<UploadJobProcessor> logger)
	{
		_fileUploadPrepareService = fileUploadPrepareService;
		_fileUploadService = fileUploadService;
		_finalizeJobService = finalizeJobService;
		_jobPlaceholderUpdater = jobPlaceholderUpdater;
		_syncRootPathProvider = syncRootPathProvider;
		_syncBarrier = syncBarrier;
		_debugDelayService = debugDelayService;
		_logger = logger;
	}

	public async Task<RemoteNodeResult> ProcessRequest(AddNodeRequest request, CancellationToken ct)
	{
		try
		{
			UploadJobV4 uploadJob;
			OneOf<UploadJobV4, Exception> result;

			using (SafeFileHandle handle = await RemoteJobHelpers.OpenHandleWithRetry(
				_syncRootPathProvider,
				request.FileSystemEntry.FileId,
				_logger,
				ct))
			{
				_logger.LogDebug("Preparing upload for `{Path}`", request.FullPath);
				// The OneOf holds either the job (T0) or the exception that stopped preparation
				// (T1).
				result = await _fileUploadPrepareService.PrepareUploadJob(request, handle, ct);

				if (result.IsT1)
				{
					_logger.LogDebug("Upload preparation failed: {Error}", result.AsT1.Message);
					return new RemoteNodeResult
					{
						ResultNode = null,
						Failure = result.AsT1,
						FileSystemPath = request.FullPath,
						Success = false,
					};
				}

				uploadJob = result.AsT0;

				_logger.LogDebug("Uploading `{Path}`", request.FullPath);
				await _fileUploadService.Upload(uploadJob, handle);

				// FileUploadService does not throw, so failure or cancellation is read back from
				// the job; a cancel with no Failure yields a failed result whose Failure is null.
				if (uploadJob.Failure is not null || uploadJob.IsCancelled)
				{
					_logger.LogDebug("Upload failed or cancelled: {Error}", uploadJob.Failure?.Message ?? "cancelled");
					_finalizeJobService.FinalizeJob(uploadJob);
					return new RemoteNodeResult
					{
						ResultNode = null,
						Failure = uploadJob.Failure,
						FileSystemPath = request.FullPath,
						Success = false,
					};
				}
			}

			// These waits run after the handle has been disposed, so the file is not held open
			// while they block.
			await _syncBarrier.CheckAsync(SyncBarrierPoint.BeforePlaceholderUpload).ConfigureAwait(false);
			await _debugDelayService.DelayAsync(DebugDelayPoint.BeforePlaceholderUpload).ConfigureAwait(false);
			_logger.LogDebug("Updating placeholder after upload");
			try
			{
				await _jobPlaceholderUpdater.UpdatePlaceholder(uploadJob).ConfigureAwait(false);
			}
			catch (MetadataNotWrittenException ex)
			{
				// The node already exists remotely here, so this result returns CreatedNode
				// alongside the failure; other exception types from UpdatePlaceholder are not
				// caught here and skip FinalizeJob.
				uploadJob.Failure = ex;
				_finalizeJobService.FinalizeJob(uploadJob);
				return new RemoteNodeResult
				{
					ResultNode = uploadJob.CreatedNode,
					Failure = ex,
					FileSystemPath = request.FullPath,
					Success = false,
				};
			}
			await _syncBarrier.CheckAsync(SyncBarrierPoint.AfterPlaceholderUpload).ConfigureAwait(false);

			// Failure was null at the upload check, so a value here appeared after that point.
			if (uploadJob.Failure is not null)
			{
				_logger.LogDebug("Placeholder update failed: {Error}", uploadJob.Failure.Message);
				_finalizeJobService.FinalizeJob(uploadJob);
				return new RemoteNodeResult
				{
					ResultNode = null,
					Failure = uploadJob.Failure,
					FileSystemPath = request.FullPath,
					Success = false,
				};
			}

			_finalizeJobService.FinalizeJob(uploadJob);
			_logger.LogDebug("Upload completed for `{Path}`", request.FullPath);
			// Failure is null on this path, and NeedsReReconciliation is passed through from the
			// job.
			return new RemoteNodeResult
			{
				ResultNode = uploadJob.CreatedNode,
				Failure = uploadJob.Failure,
				FileSystemPath = request.FullPath,
				Success = true,
				NeedsReReconciliation = uploadJob.NeedsReReconciliation,
			};
		}
		catch (IOException ex) when (ex.HResult.IsWin32Error(Windows.Win32.Foundation.WIN32_ERROR.ERROR_SHARING_VIOLATION))
		{
			// A sharing violation from any step inside the try becomes a failed result with no
			// node rather than an exception.
			return new RemoteNodeResult
			{
				ResultNode = null,
				Failure = ex,
				FileSystemPath = request.FullPath,
				Success = false,
			};
		}
	}
}
