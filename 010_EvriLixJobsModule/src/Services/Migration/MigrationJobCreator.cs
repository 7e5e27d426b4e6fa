/*
 * Turns incoming file download requests into download jobs in batches. Requests are collected
 * until 700 ms pass with no new one, and then each batch is converted, registered with analytics
 * and handed to the job adder. The subscription is created in the constructor and lasts until
 * Dispose, so the instance starts working as soon as it is built.
 */
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using R3;

namespace EvriLix.JobsModule.Services.Migration;

internal sealed class MigrationJobCreator : IDisposable
{
    /// <summary>
    /// Quiet period that closes a batch. For example, requests at 0, 300 and 600 ms produce one
    /// batch of three at about 1300 ms.
    /// </summary>
    private static readonly TimeSpan DOWNLOAD_REQUEST_THROTTLE_TIME = TimeSpan.FromMilliseconds(700);
    
    private readonly IDownloadRequestHandler _downloadOperationHandler;
    private readonly IJobsAnalyticsService _jobsAnalyticsService;
    private readonly IExceptionHandler<MigrationJobCreator> _exceptionHandler;
    private readonly ILogger<MigrationJobCreator> _logger;
    private readonly IJobAdder _jobAdder;
    private readonly CompositeDisposable _subscriptions;

    public MigrationJobCreator(IFileDownloadRequestSource fileDownloadRequestSource,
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

        // The same source drives both the data and the Debounce boundary, so a chunk is emitted
        // only after the source has been quiet for the throttle time, measured on the default time
        // provider.
        IDisposable downloadJobsSubscription = 
            fileDownloadRequestSource.DownloadOperationRequestObservable
                .Chunk(fileDownloadRequestSource.DownloadOperationRequestObservable.Debounce(DOWNLOAD_REQUEST_THROTTLE_TIME, timeProviderSource.Default))
                .SelectAwait(async (requests, ct) =>
                {
                    await ProcessDownloadRequests(requests.ToArray());
                })
                .SubscribeHandled(_exceptionHandler);

        _subscriptions = new CompositeDisposable { downloadJobsSubscription };
    }

    private async ValueTask ProcessDownloadRequests(FileDownloadOperationRequest[] requests)
    {
        _logger.LogDebug("Job creator received the following download requests:\n[\n{Requests}\n]", string.Join(",\n", requests));
        
        // A request for which the handler returns null yields no job, so three requests with one
        // null give two jobs.
        DownloadJob[] downloadJobs = requests.Select(_downloadOperationHandler.CreateJob)
            .Where(j => j != null)
            .Select(j => j!)
            .ToArray();
        
        // A batch that produces no jobs skips both analytics and the adder.
        if (downloadJobs.Length == 0)
        {
            return;
        }
        
        // Jobs are registered with analytics before they are added. An exception from either step
        // is reported to the exception handler and not rethrown, so the request stream keeps
        // running.
        try
        {
            foreach (DownloadJob downloadJob in downloadJobs)
            {
                _jobsAnalyticsService.Subscribe(downloadJob);
            }
            
            await _jobAdder.AddDownloadJobs(downloadJobs);  
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Failed to send the download job the the job manager.");
        }
    }

    /// <summary>
    /// Ends the request subscription, so no further batches are processed.
    /// </summary>
    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
