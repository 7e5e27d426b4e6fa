/*
 * Contract that prepares a batch of download jobs, returning an array, and separately downloads a
 * single job.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface IFileDownloader
{
    Task<DownloadJob[]> PrepareDownload(DownloadJob[] jobs, CancellationToken token);
    Task Download(DownloadJob job, CancellationToken token);
}
