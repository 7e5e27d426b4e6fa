/*
 * Turns two streams of requests into jobs and hands them to the job adder. Download requests are
 * gathered into batches that close after a quiet gap, and each batch becomes download jobs. File
 * operation requests pass through a buffer tied to reconciliation progress and arrive as groups.
 * Each group is split by the handler the factory resolves: locker jobs are created and awaited to
 * completion before the remaining requests become upload, rename and delete jobs. Both
 * subscriptions share one composite disposable, so disposing the creator stops all further
 * processing.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix;
using EvriLix.Shared.Data;
using EvriLix.Shared.Core;
using OneOf;
using R3;

namespace EvriLix.JobsModule;

internal sealed class JobCreator : IDisposable
{
    /// <summary>
    /// Quiet period that closes a download batch: requests at 0, 200 and 500 ms followed by silence
    /// trigger the debounce at 1200 ms, and all three are processed together.
    /// </summary>
    private static readonly TimeSpan DOWNLOAD_REQUEST_THROTTLE_TIME = TimeSpan.FromMilliseconds(700);

    private readonly IDownloadRequestHandler _downloadOperationHandler;
    private readonly IJobsAnalyticsService _jobsAnalyticsService;
    private readonly IFileOperationRequestHandlerFactory _fileOperationRequestHandlerFactory;
    private readonly IExceptionHandler<JobCreator> _exceptionHandler;
    private readonly ILogger<JobCreator> _logger;
    private readonly IJobAdder _jobAdder;
    private readonly CompositeDisposable _subscriptions;

    public JobCreator(
        IRequestAmendmentService requestAmendmentService,
        IFileDownloadRequestSource fileDownloadRequestSource,
        IReconciliationProgressSource reconciliationProgressSource,
        IDownloadRequestHandler downloadOperationHandler,
        IExceptionHandler<JobCreator> exceptionHandler,
        ITimeProvidersSource timeProviderSource,
        ILogger<JobCreator> logger,
        IJobAdder jobAdder,
        IJobsAnalyticsService jobsAnalyticsService,
        IFileOperationRequestHandlerFactory fileOperationRequestHandlerFactory)
    {
        _fileOperationRequestHandlerFactory = fileOperationRequestHandlerFactory;
        _downloadOperationHandler = downloadOperationHandler;
        _jobsAnalyticsService = jobsAnalyticsService;
        _exceptionHandler = exceptionHandler;
        _jobAdder = jobAdder;
        _logger = logger;

        _subscriptions = new CompositeDisposable(
            fileDownloadRequestSource.DownloadOperationRequestObservable
                .Chunk(fileDownloadRequestSource.DownloadOperationRequestObservable.Debounce(DOWNLOAD_REQUEST_THROTTLE_TIME, timeProviderSource.Default))
                .SelectAwait((requests, ct) => ProcessDownloadRequests(requests.ToArray()))
                .SubscribeHandled(exceptionHandler),

            requestAmendmentService.FileOperationRequestsObservable
                .ConditionalBuffer(
                    reconciliationProgressSource.ReconciliationProgressObservable,
                    p => p.IsRunning)
                .SelectMany(g => g.ToObservable())
                .SelectAwait((requests, ct) => ProcessRequest(requests.Distinct().ToArray()))
                .SubscribeHandled(exceptionHandler));
    }

    /// <summary>
    /// Every handler receives the whole array as context alongside its own request. Exceptions from
    /// resolving handlers, creating jobs or adding them are caught and reported here, so the
    /// returned task completes normally.
    /// </summary>
    private async ValueTask ProcessRequest(FileOperationRequest[] requests)
    {
        if (requests.Length == 0)
        {
            _logger.LogDebug("Job creator received empty request, finishing");
            return;
        }

        _logger.LogDebug("Job creator received following requests:\n[\n{Requests}\n]", string.Join(",\n", requests));

        try
        {
            // Pairs whose handler is a LockerOperationHandler go to Matching, all others to
            // Remaining.
            var requestHandlers = requests
                .Select(request => (
                    request: request,
                    handler: _fileOperationRequestHandlerFactory.ResolveRequestHandler(request)))
                .Split(r => r.handler is LockerOperationHandler);

            var lockerRequests = requestHandlers.Matching;
            var fileRequests = requestHandlers.Remaining;

            // Locker jobs are awaited until they complete, so file jobs from the same collection
            // are added only afterwards; the bool result is not used here.
            await ProcessLockers(lockerRequests, requests);
            await ProcessFiles(fileRequests, requests);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Failed to send jobs the the job manager.");
        }
    }

    /// <summary>
    /// Groups the created locker jobs by kind, submits them as one batch and waits for each job's
    /// observable to deliver its last value. Returns true when no jobs were produced or when every
    /// job ends with status Finished; other job types are ignored.
    /// </summary>
    private async Task<bool> ProcessLockers(
        (FileOperationRequest request, IFileOperationRequestHandler handler)[] lockerRequests,
        FileOperationRequest[] requests)
    {
        var lockerJobs = (await Task.WhenAll(lockerRequests.Select(tuple => tuple.handler.CreateJobs(tuple.request, requests))))
            .SelectMany(j => j)
            .ToArray();

        if (lockerJobs.Length == 0)
        {
            return true;
        }

        List<CreateLockerJob> createLockerJobs = [];
        List<RenameLockerJob> renameLockerJobs = [];
        List<DeleteLockerJob> deleteLockerJobs = [];
        
        foreach (var job in lockerJobs)
        {
            switch (job)
            {
                case CreateLockerJob createLockerJob:
                    createLockerJobs.Add(createLockerJob);
                    continue;
                case RenameLockerJob renameLockerJob:
                    renameLockerJobs.Add(renameLockerJob);
                    continue;
                case DeleteLockerJob deleteLockerJob:
                    deleteLockerJobs.Add(deleteLockerJob);
                    break;
            }
        }

        _logger.LogInformation(
            """
            Adding {creates} locker creations, {renames} locker renames, {deletes} locker deletes to batch
            """,
            createLockerJobs.Count,
            renameLockerJobs.Count,
            deleteLockerJobs.Count);

        IEnumerable<Observable<Job>> nonSerialObservables = createLockerJobs
            .Select(j => j.AsObservable())
            .Concat(deleteLockerJobs.Select(j => j.AsObservable()))
            .Concat(renameLockerJobs.Select(j => j.AsObservable()));
        
        // The LastAsync tasks are created here, before AddLockerBatch is called, so a job that
        // completes during the call is still observed.
        IEnumerable<Task<Job>> tasks = nonSerialObservables.Select(o => o.LastAsync()).ToArray();

        // Wait for executable jobs to be created before returning to keep logic sequential while awaiting isn't necessary
        await _jobAdder.AddLockerBatch(
            createLockerJobs.ToArray(),
            deleteLockerJobs.ToArray(),
            renameLockerJobs.ToArray());

        // If any of these tasks faults, this await throws, file processing for the collection is
        // skipped and ProcessRequest reports the exception.
        await Task.WhenAll(tasks);

        return createLockerJobs.Select(j => j.Status == JobStatus.Finished)
            .Concat(deleteLockerJobs.Select(j => j.Status == JobStatus.Finished))
            .Concat(renameLockerJobs.Select(j => j.Status == JobStatus.Finished))
            .All(x => x);
    }

    /// <summary>
    /// Submits upload, rename and delete jobs in one AddBatch call; returns without calling the
    /// adder when no job was created, and drops jobs of any other type.
    /// </summary>
    private async Task ProcessFiles(
        (FileOperationRequest request, IFileOperationRequestHandler handler)[] fileRequests,
        FileOperationRequest[] requests)
    {
        List<UploadJob> uploads = [];
        List<RenameJob> renames = [];
        List<DeleteJob> deletes = [];

        var fileJobs = (await Task.WhenAll(fileRequests.Select(tuple => tuple.handler.CreateJobs(tuple.request, requests))))
            .SelectMany(j => j)
            .ToArray();

        if (fileJobs.Length == 0)
        {
            return;
        }

        foreach (var job in fileJobs)
        {
            switch (job)
            {
                case UploadJob uploadJob:
                    // Only upload jobs are registered with the analytics service here.
                    _jobsAnalyticsService.Subscribe(job);
                    uploads.Add(uploadJob);
                    break;
                case RenameJob renameJob:
                    renames.Add(renameJob);
                    break;
                case DeleteJob deleteJob:
                    // Deletes are deduplicated by Path, keeping the first one seen; duplicate
                    // uploads or renames are all kept.
                    if (!deletes.Any(j => j.Path == deleteJob.Path))
                    {
                        deletes.Add(deleteJob);
                    }
                    break;
            }
        }

        _logger.LogInformation(
            """
            Adding {uploads} file uploads, {renames} file renames, {deletes} file deletes to batch
            """,
            uploads.Count,
            renames.Count,
            deletes.Count);

        await _jobAdder.AddBatch(uploads.ToArray(), renames.ToArray(), deletes.ToArray());
    }

    /// <summary>
    /// Requests for which the handler returns null are dropped, and an empty result ends the call
    /// without touching the adder.
    /// </summary>
    private async ValueTask ProcessDownloadRequests(FileDownloadOperationRequest[] requests)
    {
        _logger.LogDebug("Job creator received the following download requests:\n[\n{Requests}\n]", string.Join(",\n", requests));

        var downloadJobs = requests
            .Select(_downloadOperationHandler.CreateJob)
            .Where(j => j is not null)
            .Select(j => j!)
            .ToArray();

        if (downloadJobs.Length == 0)
        {
            return;
        }

        try
        {
            foreach (var job in downloadJobs)
            {
                // Each job is registered with analytics before the batch goes to AddDownloadJobs;
                // a failure in either step is caught and reported, not rethrown.
                _jobsAnalyticsService.Subscribe(job);
            }

            await _jobAdder.AddDownloadJobs(downloadJobs);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Failed to send the download job the the job manager.");
        }
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
