/*
 * Sends the thumbnail data prepared on an upload job to cloud storage as a single-part upload and
 * records the resulting object id on the job. It does nothing unless a thumbnail was generated.
 * Otherwise it uploads the one chunk, stores the returned ETag, then completes the upload with
 * that chunk. Errors are reported and stored in the job's Failure, unlike encryption errors, which
 * are only logged as warnings.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

using R3;

namespace EvriLix.JobsModule;

internal class ThumbnailUploadService(
    ICloudStorageService cloudStorageService, 
    ILogger<ThumbnailUploadService> logger,
    IExceptionHandler<ThumbnailUploadService> exceptionHandler, 
    IPathHashConverter pathHashConverter) : IThumbnailUploadService
{
    public async Task UploadThumbnail(
        UploadJob uploadJob,
        CancellationToken cancellationToken = default)
    {
        if (!uploadJob.ThumbnailUploadData.IsThumbnailGenerated)
        {
            return;
        }

        logger.LogDebug("Uploading the thumbnail for `{Path}`.", uploadJob.Path);
        try
        {
            var uploadProgressSubject = new Subject<long>();
            var response = await cloudStorageService.UploadPart(
                chunk: uploadJob.ThumbnailUploadData.Chunk,
                progressObserver: uploadProgressSubject.AsObserver(),
                cancellationToken: cancellationToken
            );

            // A blank response is treated as a missing ETag and goes to the catch block, so
            // completion is never attempted.
            if (string.IsNullOrWhiteSpace(response))
            {
                throw new MissingETagException(1);
            }

            uploadJob.ThumbnailUploadData.SetETag(response);
            logger.LogDebug("Thumbnail data for `{Path}` transmitted successfully, completing upload.", uploadJob.Path);
            // The completion request lists only the thumbnail chunk and carries the job's
            // LockerId; it is built after SetETag has stored the ETag on the thumbnail data.
            var uploadToComplete = new UploadToComplete
            {
                UploadId = uploadJob.ThumbnailUploadData.UploadId,
                FileChunks = [uploadJob.ThumbnailUploadData.Chunk],
                LockerId = uploadJob.LockerId
            };
            var completedUpload = await cloudStorageService.CompleteUpload(uploadToComplete, cancellationToken);
            logger.LogDebug("Thumbnail for `{Path}` uploaded successfully.", uploadJob.Path);
            uploadJob.ThumbnailUploadData.ObjectId = completedUpload.UploadedObjectId;
        }
        catch (Exception e)
        {
            exceptionHandler.HandleAsError(e,
                $"Failed to upload the thumbnail for `{pathHashConverter.GetHashedPath(uploadJob.Path)}`.",
                true);
            uploadJob.Failure = e;
        }
    }
}
