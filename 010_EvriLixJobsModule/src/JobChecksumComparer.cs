/*
 * Checks whether an upload of a file that already has a former cloud object can be skipped. When
 * the file-tree node is a file with an equal checksum and its cloud content exists, the upload is
 * cancelled and the local file is marked in sync, using the node's mod time. The same job object
 * is always returned, and any exception is reported as a warning and stored on its Failure.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal partial class JobChecksumComparer : IJobChecksumComparer
{
	private readonly ILogger<JobChecksumComparer> _logger;
	private readonly IExceptionHandler<JobChecksumComparer> _exceptionHandler;
	private readonly IFileTreeManager _fileTreeManager;
	private readonly ICloudFilterApi _cloudFilterApi;
	private readonly ICloudStorageService _cloudStorageService;
	private readonly IAppSettingsRepository _appSettingsRepository;

	public JobChecksumComparer(
		ILogger<JobChecksumComparer> logger,
		IExceptionHandler<JobChecksumComparer> exceptionHandler,
		IFileTreeManager fileTreeManager,
		ICloudFilterApi cloudFilterApi,
		ICloudStorageService cloudStorageService,
		IAppSettingsRepository appSettingsRepository
	)
	{
		_logger = logger;
		_exceptionHandler = exceptionHandler;
		_fileTreeManager = fileTreeManager;
		_cloudFilterApi = cloudFilterApi;
		_cloudStorageService = cloudStorageService;
		_appSettingsRepository = appSettingsRepository;
	}

	public async Task<UploadJob> CompareLocalChecksumToRemote(UploadJob uploadJob)
	{
		FileTreeFile fileNode = default;

		_logger.LogDebug("{method} processing {file}, `{path}`", nameof(CompareLocalChecksumToRemote), uploadJob.FileId, uploadJob.Path);

		try
		{
			// A cancelled job throws here; the catch stores the OperationCanceledException as
			// Failure.
			uploadJob.CancellationToken.ThrowIfCancellationRequested();

			// Without a former object id there is no cloud copy to compare against, so the job is
			// returned unchanged.
			if (uploadJob.FormerObjectId is null)
			{
				return uploadJob;
			}

			// The conditions short-circuit: the node must exist, must be a FileTreeFile, and must
			// have a checksum equal ignoring case (for example "AB12" equals "ab12"). Only then is
			// the cloud content check awaited.
			if (_fileTreeManager.FileTreeNodes.TryGetValue(uploadJob.FileId, out var node)
					&& (fileNode = node as FileTreeFile) is not null
					&& fileNode.Checksum.Equals(uploadJob.Checksum, StringComparison.OrdinalIgnoreCase)
					&& await DoesCloudStorageContentExist(fileNode))
			{
				// local changes are the same as on the cloud, so cancel upload and update placeholder's modTime to avoid conflict caused by outdated modTimes
				_logger.LogInformation("Cancelling upload because checksum of existing file content is the same for `{FileId}`.", uploadJob.FileId);
				await uploadJob.Cancel();
				// The placeholder receives the node's mod time, not the local one, so local and
				// remote timestamps agree.
				UpdatePlaceholder(uploadJob, fileNode.ModTime);
			}
		}
		catch (Exception e)
		{
			_exceptionHandler.HandleAsWarning(e);
			uploadJob.Failure = e;
		}

		return uploadJob;
	}

	private void UpdatePlaceholder(UploadJob job, long remoteModTime)
	{
		var fileIdentity = new FileIdentity
		{
			ModTime = remoteModTime,
			Id = job.FileId,
			LockerId = job.LockerId
		};

		// A file that already has a cloud tag is updated in place and flagged in sync; any other
		// file is converted into a placeholder with the same identity.
		if (_cloudFilterApi.HasCloudTag(job.Path))
		{
			var updateData = new PlaceholderUpdateData
			{
				FileIdentity = fileIdentity,
				UpdateFlags = CfUpdateFlags.CF_UPDATE_FLAG_MARK_IN_SYNC
			};
			_cloudFilterApi.UpdatePlaceholder(job.Path, updateData);
		}
		else
		{
			_cloudFilterApi.ConvertToPlaceholder(job.Path, fileIdentity, false);
		}
	}
}
