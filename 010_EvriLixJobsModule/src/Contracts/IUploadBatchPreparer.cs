/*
 * Processes an array of upload jobs as one asynchronous batch.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface IUploadBatchPreparer
{
    Task ProcessBatchOfUploadJobs(UploadJob[] uploadJobs);
}
