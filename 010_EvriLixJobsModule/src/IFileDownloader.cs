/*
 * Declares two async steps: preparing an array of download jobs, which returns jobs, and
 * downloading one job.
 */
namespace EvriLix.JobsModule;

internal interface IFileDownloader
{
	Task<DownloadJob[]> PrepareDownload(DownloadJob[] jobs, CancellationToken token);
	Task Download(DownloadJob job, CancellationToken token);
}
