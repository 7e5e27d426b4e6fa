
/*
 * Sends an analytics event when a job started by the user reaches a final status. Subscribe
 * watches a job's observable, and SendAnalyticsImpl turns each change of status into at most one
 * event. Only download and upload jobs that end in Success, Failure or Cancelled produce events.
 * Every other job type and status is ignored.
 */
namespace EvriLix.JobsModule.Services;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

internal class JobsAnalyticsService : IJobsAnalyticsService
{
    private readonly IAnalyticsService _analyticsService;

    public JobsAnalyticsService(IAnalyticsService analyticsService)
    {
        _analyticsService = analyticsService;
    }

    public void Subscribe(Job job)
    {
        // DistinctUntilChangedBy passes on a job only when its Status differs from the last value
        // seen, so repeated updates in the same status do not send duplicate events. The
        // subscription is not stored and cannot be disposed here.
        job.AsObservable()
            .DistinctUntilChangedBy(j => j.Status)
            .Subscribe(SendAnalyticsImpl);
    }

    private void SendAnalyticsImpl(Job job)
    {
        // Jobs started by background sync never produce events, whatever their type or status.
        if (!job.IsInitiatedByUser)
        {
            return;
        }

        switch (job)
        {
            case DownloadJob j when j.Status == JobStatus.Success:
                _analyticsService.SendEvent(AnalyticsEvent.downloadFilesCompleted);
                return;

            case DownloadJob j when j.Status == JobStatus.Failure:
                _analyticsService.SendEvent(AnalyticsEvent.downloadFilesFailed);
                return;

            case DownloadJob j when j.Status == JobStatus.Cancelled:
                _analyticsService.SendEvent(AnalyticsEvent.downloadFilesCancelled);
                return;

            case UploadJob j when j.Status == JobStatus.Success:
                _analyticsService.SendEvent(AnalyticsEvent.uploadFilesCompleted);
                return;

            case UploadJob j when j.Status == JobStatus.Failure:
                _analyticsService.SendEvent(AnalyticsEvent.uploadFilesFailed);
                return;

            case UploadJob j when j.Status == JobStatus.Cancelled:
                _analyticsService.SendEvent(AnalyticsEvent.uploadFilesCancelled);
                return;

            default:
                return;
        }
    }
}
