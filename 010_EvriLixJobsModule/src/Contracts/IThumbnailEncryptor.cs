/*
 * Encrypts the thumbnail for an upload job, with optional cancellation support.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface IThumbnailEncryptor
{
    Task EncryptThumbnail(UploadJob uploadJob, CancellationToken cancellationToken = default);
}
