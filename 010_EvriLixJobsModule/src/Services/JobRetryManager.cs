/*
 * Handles the retry-failed-jobs notification, which the job manager publishes on Resume. It takes
 * every job out of the failure pool, triggers a reconciliation scan, and then emits delete
 * requests for the failed delete jobs on an observable that consumers of the retry source
 * subscribe to. If any step after dequeuing throws, the error is reported and all dequeued jobs
 * return to the failure pool.
 */
using System.Collections.Generic;
using MediatR;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services;

using EvriLix.Shared.Contracts;
using Shared.Data.Messages;

using R3;

internal class JobRetryManager : INotificationHandler<RetryFailedJobsMessage>, IFileOperationRetryRequestSource
{
    public Observable<FileOperationRequest[]> FileOperationRequestsObservable => _operationRetrySubject;
    /// <summary>
    /// Every retry pass pushes one array here, even when it holds no requests.
    /// </summary>
    private readonly Subject<FileOperationRequest[]> _operationRetrySubject = new();

    private readonly IFailureJobPool _failureJobPool;
    private readonly IExceptionHandler<JobRetryManager> _exceptionHandler;
    private readonly IReconciliationService _reconciliationService;

    public JobRetryManager(IFailureJobPool failureJobPool, IExceptionHandler<JobRetryManager> exceptionHandler, IReconciliationService reconciliationService)
    {
        _failureJobPool = failureJobPool;
        _exceptionHandler = exceptionHandler;
        _reconciliationService = reconciliationService;
    }

    private async Task RestartJobs()
    {
        // Starts out empty, so if DequeueJobs itself throws, the catch block has nothing to
        // re-enqueue.
        Job[] jobsToRestart = [];
        try
        {
            // Jobs are dequeued before the scan; if the scan throws they are not restarted and go
            // back to the failure pool for a later retry.
            jobsToRestart = _failureJobPool.DequeueJobs();

            // Making sure the tree reflects the state of the cloud.
            await _reconciliationService.TriggerScan();

            // Only DeleteJob entries are turned into requests; other dequeued jobs are not passed
            // on here.
            RestartDeleteJobs(jobsToRestart.OfType<DeleteJob>());
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to restart jobs.");
            foreach (var job in jobsToRestart)
            {
                // This also runs when RestartDeleteJobs or a subscriber of the subject throws, so
                // jobs can go back into the pool after their requests were emitted.
                _failureJobPool.Enqueue(job);
            }
        }
    }

    private void RestartDeleteJobs(IEnumerable<DeleteJob> deleteJobs)
    {
        FileOperationRequest[] deleteRequests = deleteJobs.Select(j => new FileOperationRequest(FileOperation.Delete, j.Path, string.Empty)).ToArray();
        _operationRetrySubject.OnNext(deleteRequests);
    }

    public Task Handle(RetryFailedJobsMessage notification, CancellationToken cancellationToken)
    {
        // The cancellation token is not passed on, so a retry pass cannot be cancelled once it has
        // started.
        return RestartJobs();
    }
}
