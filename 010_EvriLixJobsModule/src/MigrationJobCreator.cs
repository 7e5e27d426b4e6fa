/*
 * Collects download requests that arrive close together into one batch, turns each request into a
 * download job, registers every job with the analytics service and hands the batch to the job
 * adder. A debounced copy of the same request stream sets the batch boundary, so a chunk closes
 * once no new request has arrived for the throttle interval. Requests the handler cannot turn into
 * jobs are dropped. Failures while registering or adding are reported through the exception
 * handler rather than rethrown.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule;

/// <summary>
/// MigrationJobCreator processes bursts of download requests, creates download jobs from them and sends them to the job manager.
/// </summary>
internal sealed class MigrationJobCreator : IDisposable
{
    /// <summary>
    /// Quiet period that closes a batch: requests 300 ms apart share one chunk, while a gap longer
    /// than 700 ms starts a new one.
    /// </summary>
    private static readonly TimeSpan DOWNLOAD_REQUEST_THROTTLE_TIME = TimeSpan.FromMilliseconds(700);
    private readonly IDownloadRequestHandler _downloadOperationHandler;
    private readonly IJobsAnalyticsService _jobsAnalyticsService;
    private readonly IExceptionHandler<MigrationJobCreator> _exceptionHandler;
    private readonly ILogger<MigrationJobCreator> _logger;
    private readonly IJobAdder _jobAdder;

    private readonly CompositeDisposable _subscriptions;

    public MigrationJobCreator(
        IFileDownloadRequestSource fileDownloadRequestSource,
        IDownloadRequestHandler downloadOperationHandler,
        IExceptionHandler<MigrationJobCreator> exceptionHandler,
        ITimeProvidersSource timeProviderSource,
        ILogger<MigrationJobCreator> logger,
        IJobAdder jobAdder,
        IJobsAnalyticsService jobsAnalyticsService)
    {
        _downloadOperationHandler = downloadOperationHandler;
        _jobsAnalyticsService = jobsAnalyticsService;
        _exceptionHandler = exceptionHandler;
        _jobAdder = jobAdder;
        _logger = logger;

        var subscriptions = new CompositeDisposable();

        // Debounce uses the injected time provider, so batch timing follows that provider rather
        // than the system clock.
        fileDownloadRequestSource.DownloadOperationRequestObservable
            .Chunk(fileDownloadRequestSource.DownloadOperationRequestObservable.Debounce(
                       DOWNLOAD_REQUEST_THROTTLE_TIME, //this is required for proper job batching.
                       timeProviderSource.Default))
            .SelectAwait((requests, ct) => ProcessDownloadRequests(requests.ToArray()))
            .SubscribeHandled(exceptionHandler)
            .AddTo(subscriptions);

        _subscriptions = subscriptions;
    }

    private async ValueTask ProcessDownloadRequests(FileDownloadOperationRequest[] requests)
    {
        _logger.LogDebug("Job creator received the following download requests:\n[\n{Requests}\n]", string.Join(",\n", requests));

        // CreateJob may return null for a request; those results are filtered out before analytics
        // or the adder see them.
        DownloadJob[] downloadJobs = requests.Select(_downloadOperationHandler.CreateJob)
            .Where(j => j is not null)
            .Select(j => j!)
            .ToArray();

        if (downloadJobs.Length == 0)
        {
            return;
        }

        try
        {
            foreach (DownloadJob downloadJob in downloadJobs)
            {
                _jobsAnalyticsService.Subscribe(downloadJob);
            }

            await _jobAdder.AddDownloadJobs(downloadJobs);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to send the download job the the job manager.");
        }
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
