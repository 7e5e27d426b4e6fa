/*
 * Turns incoming file, locker and download requests into jobs and hands them to the job adder in
 * batches. The constructor wires two reactive pipelines into one disposable set. Download requests
 * are gathered until a quiet gap and then converted in ProcessDownloadRequests. File operation
 * requests are buffered against reconciliation progress, de-duplicated and passed to
 * ProcessRequest, which resolves a handler per request and runs locker work to completion before
 * adding file work. Errors in either path are reported through the injected exception handler.
 */
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Extensions;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.JobsModule.Services.FileOperationRequestHandlers;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;
using ObservableCollections.R3;
using R3;

namespace EvriLix.JobsModule.Services;

internal sealed class JobCreator : IDisposable
{
    /// <summary>
    /// Quiet gap that closes a download batch: requests arriving at 0, 300 and 600 ms followed by
    /// silence form one batch of three, emitted about 700 ms after the last one.
    /// </summary>
    private static readonly TimeSpan DOWNLOAD_REQUEST_THROTTLE_TIME = TimeSpan.FromMilliseconds(700);
    private readonly IDownloadRequestHandler _downloadOperationHandler;
    private readonly IJobsAnalyticsService _jobsAnalyticsService;
    private readonly IFileOperationRequestHandlerFactory _fileOperationRequestHandlerFactory;
    private readonly IExceptionHandler<JobCreator> _exceptionHandler;
    private readonly ILogger<JobCreator> _logger;
    private readonly IJobAdder _jobAdder;
    private readonly CompositeDisposable _subscriptions;
    
    public JobCreator(IRequestAmendmentService requestAmendmentService,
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

        // In the first pipeline, a debounced copy of the same request stream acts as the chunk
        // boundary, so each chunk holds every request received since the previous quiet gap. The
        // second pipeline buffers file operation requests with reconciliation progress and its
        // IsRunning flag as the condition. It then flattens each buffered group into its
        // individual request collections and drops duplicate requests within a collection, by
        // their equality, before processing.
        _subscriptions =
        [
            fileDownloadRequestSource.DownloadOperationRequestObservable
                .Chunk(fileDownloadRequestSource.DownloadOperationRequestObservable.Debounce(DOWNLOAD_REQUEST_THROTTLE_TIME, timeProviderSource.Default))
                .SelectAwait((requests, ct) => ProcessDownloadRequests(requests.ToArray()))
                .SubscribeHandled(exceptionHandler),

            requestAmendmentService.FileOperationRequestsObservable
                .ConditionalBuffer(reconciliationProgressSource.ReconciliationProgressObservable,
                    static p => p.IsRunning)
                .SelectMany(g => g.ToObservable())
                .SelectAwait((requests, ct) => ProcessRequest(requests.Distinct().ToArray()))
                .SubscribeHandled(exceptionHandler)
        ];
    }

    /// <summary>
    /// Returns early on an empty array. Otherwise it pairs each request with the handler resolved
    /// by the factory, and separates pairs whose handler is a LockerOperationHandler from the rest.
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
            (FileOperationRequest request, IFileOperationRequestHandler? handler)[] lockerRequests;
            (FileOperationRequest request, IFileOperationRequestHandler? handler)[] fileRequests;
            
            (lockerRequests, fileRequests) = requests
                .Select(request => (request, _fileOperationRequestHandlerFactory.ResolveRequestHandler(request)))
                .Split(r => r.Item2 is LockerOperationHandler);

            // Locker jobs are awaited until they end before file jobs are created, so file jobs
            // from the same batch are added only after the locker jobs have completed. An
            // exception from either step is caught below and reported as an error instead of
            // leaving this method.
            await ProcessLockers(lockerRequests, requests);
            await ProcessFiles(fileRequests, requests);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to send jobs the the job manager.");
        }
    }
    
    /// <summary>
    /// Every handler's CreateJobs runs concurrently and receives the whole request array alongside
    /// its own request, and the results are flattened. Returns true when no locker jobs were
    /// produced; otherwise it returns true only if every create, delete and rename locker job ended
    /// with status Finished.
    /// </summary>
    private async Task<bool> ProcessLockers((FileOperationRequest request, IFileOperationRequestHandler handler)[] lockerRequests, FileOperationRequest[] requests)
    {
        var lockerJobs = (await Task.WhenAll(lockerRequests.Select(tuple => tuple.handler.CreateJobs(tuple.request, requests))))
            .SelectMany(j => j)
            .ToArray();

        if (lockerJobs.Length == 0)
            return true;
        
        var createLockerJobs = new List<CreateLockerJob>();
        var renameLockerJobs = new List<RenameLockerJob>();
        var deleteLockerJobs = new List<DeleteLockerJob>();

        // Jobs of any other type go into no list and so are not added.
        foreach (var job in lockerJobs)
        {
            switch (job)
            {
                case CreateLockerJob createJob: createLockerJobs.Add(createJob); break;
                case RenameLockerJob renameJob: renameLockerJobs.Add(renameJob); break;
                case DeleteLockerJob deleteJob: deleteLockerJobs.Add(deleteJob); break;
            }
        }
        
        _logger.LogInformation("Adding {creates} locker creations, {renames} locker renames, {deletes} locker deletes to batch",
            createLockerJobs.Count, renameLockerJobs.Count, deleteLockerJobs.Count);

        // The wait tasks are created here, before AddLockerBatch, so a job that completes during
        // the call is still observed. The order is create, delete, rename.
        var waitTasks = createLockerJobs.Select(j => j.AsObservable())
            .Concat(deleteLockerJobs.Select(j => j.AsObservable()))
            .Concat(renameLockerJobs.Select(j => j.AsObservable()))
            .Select(o => o.LastAsync())
            .ToArray();

        await _jobAdder.AddLockerBatch(createLockerJobs.ToArray(), deleteLockerJobs.ToArray(), renameLockerJobs.ToArray());
        
        // Waits for each job's observable to emit its last value before the statuses are read
        // below.
        await Task.WhenAll(waitTasks);

        return createLockerJobs.Select(j => j.Status == Shared.Data.Enums.Jobs.JobStatus.Finished)
            .Concat(deleteLockerJobs.Select(j => j.Status == Shared.Data.Enums.Jobs.JobStatus.Finished))
            .Concat(renameLockerJobs.Select(j => j.Status == Shared.Data.Enums.Jobs.JobStatus.Finished))
            .All(x => x);
    }

    /// <summary>
    /// Handlers run concurrently, as for lockers. Uploads are registered with the analytics service
    /// before being added, and all three kinds go to the job adder in a single AddBatch call.
    /// Nothing is added when the handlers produce no jobs.
    /// </summary>
    private async Task ProcessFiles((FileOperationRequest request, IFileOperationRequestHandler? handler)[] fileRequests, FileOperationRequest[] requests)
    {
        var uploads = new List<UploadJob>();
        var renames = new List<RenameJob>();
        var deletes = new List<DeleteJob>();

        var jobs = (await Task.WhenAll(fileRequests.Select(tuple => tuple.handler!.CreateJobs(tuple.request, requests))))
            .SelectMany(j => j)
            .ToArray();

        if (jobs.Length == 0)
            return;

        foreach (var job in jobs)
        {
            switch (job)
            {
                case UploadJob upload:
                    _jobsAnalyticsService.Subscribe(job);
                    uploads.Add(upload);
                    break;
                case RenameJob rename: renames.Add(rename); break;
                case DeleteJob delete:
                {
                    // Only the first delete for a path is kept, so two DeleteJob items for the
                    // same path yield one entry; renames and uploads are not de-duplicated.
                    if (!deletes.Any(j => j.Path == delete.Path))
                    {
                        deletes.Add(delete);
                    }

                    break;
                }
            }
        }

        _logger.LogInformation("Adding {uploads} file uploads, {renames} file renames, {deletes} file deletes to batch",
            uploads.Count, renames.Count, deletes.Count);
        
        await _jobAdder.AddBatch(uploads.ToArray(), renames.ToArray(), deletes.ToArray());
    }

    /// <summary>
    /// Null results from the download handler are dropped, and if none remain nothing is sent.
    /// Analytics subscriptions are made before the jobs are added. The try block covers only
    /// subscribing and adding, so an exception from CreateJob leaves this method uncaught.
    /// </summary>
    private async ValueTask ProcessDownloadRequests(FileDownloadOperationRequest[] requests)
    {
        _logger.LogDebug("Job creator received the following download requests:\n[\n{Requests}\n]", string.Join(",\n", requests));
        
        var jobs = requests
            .Select(_downloadOperationHandler.CreateJob)
            .Where(j => j is not null)
            .Select(j => j!)
            .ToArray();

        if (jobs.Length == 0)
            return;

        try
        {
            foreach (var job in jobs)
            {
                _jobsAnalyticsService.Subscribe(job);
            }
            await _jobAdder.AddDownloadJobs(jobs);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to send the download job the the job manager.");
        }
    }

    /// <summary>
    /// Stops both request pipelines by disposing their subscriptions.
    /// </summary>
    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
