/*
 * Declares an async comparison of an upload job's local checksum with the remote one, returning an
 * upload job.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IJobChecksumComparer
{
	Task<UploadJob> CompareLocalChecksumToRemote(UploadJob uploadJob);
}
