/*
 * Contract that turns a single file download request into one download job, synchronously.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Contracts;

internal interface IDownloadRequestHandler
{
    DownloadJob CreateJob(FileDownloadOperationRequest request);
}
