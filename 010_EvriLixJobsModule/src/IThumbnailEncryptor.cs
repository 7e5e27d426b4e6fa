/*
 * Declares async thumbnail encryption for an upload job, with optional cancellation.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IThumbnailEncryptor
{
	Task EncryptThumbnail(UploadJob uploadJob, CancellationToken cancellationToken = default);
}
