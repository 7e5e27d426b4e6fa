/*
 * Queues new jobs in three groups. File jobs, locker jobs and downloads are added separately.
 * Argument order differs: AddBatch takes upload, rename, delete, while AddLockerBatch takes
 * create, delete, rename.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.JobsModule;

namespace EvriLix.JobsModule.Contracts;

internal interface IJobAdder : IJobManager
{
    Task AddBatch(
        UploadJob[] uploadJobs,
        RenameJob[] renameJobs,
        DeleteJob[] deleteJobs);

    Task AddLockerBatch(
        CreateLockerJob[] createLockerJobs,
        DeleteLockerJob[] deleteLockerJobs,
        RenameLockerJob[] renameLockerJobs);
    
    Task AddDownloadJobs(DownloadJob[] downloadJobs);
}
