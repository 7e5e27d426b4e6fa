/*
 * Extends IJobManager with async adding of three separate groups: batches of upload, rename and
 * delete jobs; batches of locker jobs; and download jobs.
 */
using EvriLix.Shared.Contracts;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IJobAdder : IJobManager
{
	Task AddBatch(UploadJob[] uploadJobs, RenameJob[] renameJobs, DeleteJob[] deleteJobs);
	Task AddLockerBatch(CreateLockerJob[] createLockerJobs, DeleteLockerJob[] deleteLockerJobs, RenameLockerJob[] renameLockerJobs);
	Task AddDownloadJobs(DownloadJob[] downloadJobs);
}
