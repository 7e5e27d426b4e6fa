/*
 * Takes an upload job and hands back an upload job asynchronously.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface IJobChecksumComparer
{
    Task<UploadJob> CompareLocalChecksumToRemote(UploadJob uploadJob);
}
