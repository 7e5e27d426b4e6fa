/*
 * Declares async processing of a batch of upload jobs.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IUploadBatchPreparer
{
	Task ProcessBatchOfUploadJobs(UploadJob[] uploadJobs);
}
