/*
 * Keeps the common bookkeeping for one kind of job: AddRange takes a batch, drops jobs whose path
 * is already in progress, posts the rest into the start block that each subclass supplies, and
 * records them by path in JobsInProgress before passing them to the jobs writer. The subclass
 * pipeline ends by calling FinalizeJob, which picks the success or failure branch from the job's
 * Failure. Both branches remove the path from JobsInProgress, so it can be accepted again. A
 * failed job is sent to the failure pool only while it is still the registered job for its path.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts.Exceptions;

namespace EvriLix.JobsModule.Services.JobPools;

internal abstract class JobPool<T> : IJobPool<T>
    where T : Job
{
    /// <summary>
    /// Keyed by job path, so at most one job per path is tracked at a time.
    /// </summary>
    public ConcurrentDictionary<string, T> JobsInProgress { get; } = new();

    private readonly IFailureJobPool _failureJobPool;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IExceptionHandler<JobPool<T>> _exceptionHandler;
    private readonly ILogger<JobPool<T>> _logger;
    private readonly IJobsWriter _jobsWriter;

    protected JobPool(
        IFailureJobPool failureJobPool,
        IPathHashConverter pathHashConverter,
        IExceptionHandler<JobPool<T>> exceptionHandler,
        ILogger<JobPool<T>> logger,
        IJobsWriter jobsWriter)
    {
        _failureJobPool = failureJobPool;
        _pathHashConverter = pathHashConverter;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _jobsWriter = jobsWriter;
    }

    protected abstract ITargetBlock<T> StartBlock { get; }

    public virtual Task AddRange(T[] jobs)
    {
        if (jobs.Length == 0)
        {
            return Task.CompletedTask;
        }

        // Done before the duplicate check, so failed jobs related to this batch are removed even
        // for jobs later discarded as duplicates.
        _failureJobPool.RemoveRelatedFailedJobs(jobs);

        // Holds only the jobs actually posted, so discarded duplicates are never passed to the
        // jobs writer.
        var postedJobs = new List<T>(jobs.Length);
        foreach (var job in jobs)
        {
            _logger.LogDebug(
                "Received `{Type}` Id `{JobId}` for file `{Id}`, `{Path}`, locker `{Locker}`",
                typeof(T).Name,
                job.Id,
                job.FileId,
                _pathHashConverter.GetHashedPath(job.Path),
                job.LockerId);

            // A duplicate path is skipped; the remaining jobs in the array are still processed.
            if (JobsInProgress.ContainsKey(job.Path))
            {
                _logger.LogWarning(
                    "Duplicate job for file `{Path}` submitted to JobPool. Discarding.",
                    _pathHashConverter.GetHashedPath(job.Path));
                continue;
            }

            StartBlock.Post(job);
            JobsInProgress[job.Path] = job;
            postedJobs.Add(job);
        }

        foreach (var job in postedJobs)
        {
            // Runs after the loop, so every posted job is already in JobsInProgress when the
            // writer sees it.
            _jobsWriter.AddJob(job);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only forgets the tracking; jobs already in the pipeline keep running, and a failed one then
    /// finds no entry and is not sent to the failure pool.
    /// </summary>
    public void ClearState() => JobsInProgress.Clear();

    protected virtual void FinalizeJob(T job)
    {
        try
        {
            if (job.Failure is not null)
            {
                FinalizeUnsuccessfulJob(job);
            }
            else
            {
                FinalizeSuccessfulJob(job);
            }
        }
        catch (Exception exception)
        {
            // Finalization errors are wrapped and reported as errors here rather than thrown, so
            // they never reach whoever called FinalizeJob.
            var ex = new UnrecoverableJobFailureException("Finalization failed", exception).RethrowWithFullCallstack();
            _exceptionHandler.HandleAsError(ex, $"Error finalizing job for file `{job.FileId}`");
        }
    }

    protected virtual void FinalizeUnsuccessfulJob(T job)
    {
        // since the same file operation can fail multiple times
        // ensure the same job still exist in JobsInProgress before finalizing operation
        if (JobsInProgress.TryGetValue(job.Path, out var expectedJob) &&
            expectedJob == job &&
            JobsInProgress.TryRemove(job.Path, out _))
        {
            // Jobs in the failure pool are later cleared by RemoveRelatedFailedJobs when a related
            // batch arrives in AddRange.
            job.FinishWithStatus(JobStatus.PermanentFailure);
            _failureJobPool.Enqueue(job);

            _exceptionHandler.HandleAsDebug(job.Failure, $"Job for `{job.FileId}` finished with failure.");

            _logger.LogInformation(
                "`{Type}` Id `{JobId}` for `{FileId}`, `{Path}` finished with failure - `{ExceptionName}`.",
                typeof(T).Name,
                job.Id,
                job.FileId,
                _pathHashConverter.GetHashedPath(job.Path),
                job.Failure!.GetBaseException().GetType().Name);
        }
    }

    protected virtual void FinalizeSuccessfulJob(T job)
    {
        // Unlike the failure branch, this removes the path without checking that the stored job is
        // this instance.
        JobsInProgress.TryRemove(job.Path, out _);

        job.FinishWithStatus(JobStatus.Successful);

        _logger.LogInformation("`{Type}` for `{Id}`, `{Path}` finished successfully.", typeof(T).Name, job.FileId, _pathHashConverter.GetHashedPath(job.Path));
    }
}
