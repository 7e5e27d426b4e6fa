/*
 * Uploads an already encrypted thumbnail as a single-part cloud upload and records the resulting
 * object id on the job. It returns at once when no thumbnail was generated. Otherwise it sends the
 * one chunk, stores its ETag, then completes the upload with that chunk and the job's locker id.
 * Any failure is logged as an error and saved as the job's Failure instead of being thrown.
 */
namespace EvriLix.JobsModule.Services.Thumbnails;

using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using R3;

internal class ThumbnailUploadService : IThumbnailUploadService
{
	private readonly ILogger<ThumbnailUploadService> _logger;
	private readonly IExceptionHandler<ThumbnailUploadService> _exceptionHandler;
	private readonly ICloudStorageService _cloudStorageService;
	private readonly IPathHashConverter _pathHashConverter;

	public ThumbnailUploadService(
		ICloudStorageService cloudStorageService,
		ILogger<ThumbnailUploadService> logger,
		IExceptionHandler<ThumbnailUploadService> exceptionHandler,
		IPathHashConverter pathHashConverter)
	{
		this._cloudStorageService = cloudStorageService;
		this._logger = logger;
		this._exceptionHandler = exceptionHandler;
		this._pathHashConverter = pathHashConverter;
	}

	public async Task UploadThumbnail(UploadJob uploadJob, CancellationToken cancellationToken = default)
	{
		if (!uploadJob.ThumbnailUploadData.IsThumbnailGenerated)
		{
			return;
		}

		this._logger.LogDebug("Uploading the thumbnail for `{Path}`.", uploadJob.Path);

		try
		{
			// Progress goes to a new subject that nothing in this method subscribes to, so the
			// values are discarded.
			string eTag = await this._cloudStorageService.UploadPart(
				uploadJob.ThumbnailUploadData.Chunk,
				new Subject<long>().AsObserver(),
				cancellationToken);

			// A null or whitespace ETag throws, and the catch below turns it into the job's
			// Failure.
			if (string.IsNullOrWhiteSpace(eTag))
			{
				throw new MissingETagException(1);
			}

			uploadJob.ThumbnailUploadData.SetETag(eTag);

			this._logger.LogDebug("Thumbnail data for `{Path}` transmitted successfully, completing upload.", uploadJob.Path);

			UploadToComplete uploadToComplete = new()
			{
				UploadId = uploadJob.ThumbnailUploadData.UploadId,
				FileChunks =
				[
					uploadJob.ThumbnailUploadData.Chunk,
				],
				LockerId = uploadJob.LockerId,
			};

			CompletedUpload completedUpload = await this._cloudStorageService.CompleteUpload(uploadToComplete, cancellationToken);
			this._logger.LogDebug("Thumbnail for `{Path}` uploaded successfully.", uploadJob.Path);
			// ObjectId is set only after completion succeeds, so a failed upload leaves it
			// untouched.
			uploadJob.ThumbnailUploadData.ObjectId = completedUpload.UploadedObjectId;
		}
		catch (Exception ex)
		{
			this._exceptionHandler.HandleAsError(ex, $"Failed to upload the thumbnail for `{this._pathHashConverter.GetHashedPath(uploadJob.Path)}`.");
			uploadJob.Failure = ex;
		}
	}
}
