/*
 * Turns a job object into the JobInfo snapshot used for display and bookkeeping, choosing the
 * conversion by the job's runtime type; v3 and V4 job types are both covered.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public static class JobInfoFactory
{
    public static JobInfo FromJob<TJob>(TJob job) where TJob : notnull
    {
        // Any type not listed, such as a new job type, makes this throw NotImplementedException,
        // and JobsReadWriter calls it for every emitted job and in RemoveJob.
        return job switch
        {
            UploadJob uploadJob => uploadJob.ToJobInformation(),
            RenameJob renameJob => renameJob.ToJobInformation(),
            DeleteJob deleteJob => deleteJob.ToJobInformation(),
            DownloadJob downloadJob => downloadJob.ToJobInformation(),
            CreateLockerJob createLockerJob => createLockerJob.ToJobInformation(),
            RenameLockerJob renameLockerJob => renameLockerJob.ToJobInformation(),
            DeleteLockerJob deleteLockerJob => deleteLockerJob.ToJobInformation(),
            UploadJobV4 uploadJob => uploadJob.ToJobInformation(),
            UpdateJobV4 updateJob => updateJob.ToJobInformation(),
            DeleteJobV4 deleteJob => deleteJob.ToJobInformation(),
            DownloadJobV4 downloadJob => downloadJob.ToJobInformation(),

            _ => throw new NotImplementedException($"Unknown job type: {job.GetType()}")
        };
    }
}
