/*
 * Declares async thumbnail upload for an upload job, with optional cancellation.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IThumbnailUploadService
{
	Task UploadThumbnail(UploadJob uploadJob, CancellationToken cancellationToken = default);
}
