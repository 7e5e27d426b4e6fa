/*
 * Declares creation of a DownloadJob from a file download request.
 */
namespace EvriLix.JobsModule;

internal interface IDownloadRequestHandler
{
	DownloadJob CreateJob(EvriLix.Shared.Data.FileDownloadOperationRequest request);
}
