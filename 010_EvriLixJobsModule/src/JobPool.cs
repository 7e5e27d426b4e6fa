/*
 * Provides the shared submission and finalization logic for job pools whose processing pipelines
 * are supplied by subclasses through StartBlock. AddRange clears matching entries from the failure
 * pool, posts each new job, records it in JobsInProgress by path, and then adds the posted jobs to
 * the jobs writer. When the pipeline calls FinalizeJob, the job leaves JobsInProgress and is
 * either marked successful or marked failed and handed to the failure pool.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

// ReSharper disable once CheckNamespace
namespace EvriLix.JobsModule;

internal abstract class JobPool<T> : IJobPool<T>
    where T : Job
{
    private readonly IFailureJobPool _failureJobPool;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IExceptionHandler<JobPool<T>> _exceptionHandler;
    private readonly ILogger<JobPool<T>> _logger;
    private readonly IJobsWriter _jobsWriter;
    protected abstract ITargetBlock<T> StartBlock { get; }

    /// <summary>
    /// Keyed by path, so a pool tracks at most one job per file; AddRange uses it to reject
    /// duplicates, and finalization removes the entry.
    /// </summary>
    public ConcurrentDictionary<string, T> JobsInProgress { get; } = new();

    protected JobPool(IFailureJobPool failureJobPool, IPathHashConverter pathHashConverter, IExceptionHandler<JobPool<T>> exceptionHandler, ILogger<JobPool<T>> logger, IJobsWriter jobsWriter)
    {
        _failureJobPool = failureJobPool;
        _pathHashConverter = pathHashConverter;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _jobsWriter = jobsWriter;
    }

    public virtual Task AddRange(T[] jobs)
    {
        if (jobs.Length == 0)
        {
            return Task.CompletedTask;
        }

        // Earlier failures are removed for every job in the array, including jobs that are skipped
        // below as duplicates.
        _failureJobPool.RemoveRelatedFailedJobs(jobs);

        var postedJobs = new List<T>(jobs.Length);
        foreach (var job in jobs)
        {
            _logger.LogDebug(
                "Received `{Type}` Id `{JobId}` for file `{Id}`, `{Path}`, locker `{Locker}`",
                typeof(T).Name, job.Id, job.FileId, _pathHashConverter.GetHashedPath(job.Path), job.LockerId);

            // A duplicate is skipped; the remaining jobs in the array are still processed.
            if (JobsInProgress.ContainsKey(job.Path))
            {
                _logger.LogWarning("Duplicate job for file `{Path}` submitted to JobPool. Discarding.", _pathHashConverter.GetHashedPath(job.Path));
                continue;
            }

            StartBlock.Post(job);
            JobsInProgress[job.Path] = job;
            postedJobs.Add(job);
        }

        // Only jobs that were actually posted are recorded by the writer, and only after all posts
        // are done.
        foreach (var job in postedJobs)
        {
            _jobsWriter.AddJob(job);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only tracking is cleared. Jobs already in the pipeline keep running, and a failing one then
    /// finds no entry and is not sent to the failure pool.
    /// </summary>
    public void ClearState()
    {
        JobsInProgress.Clear();
    }

    protected virtual void FinalizeJob(T job)
    {
        try
        {
            if (job.Failure != null)
            {
                FinalizeUnsuccessfulJob(job);
            }
            else
            {
                FinalizeSuccessfulJob(job);
            }
        }
        catch (Exception ex)
        {
            // Catching here keeps the finalize ActionBlock from faulting, which DownloadJobPool
            // would report as a critical pipeline stop.
            var unrecoverable = new UnrecoverableJobFailureException("Finalization failed", ex)
                .RethrowWithFullCallstack();
            _exceptionHandler.HandleAsError(unrecoverable, $"Error finalizing job for file `{job.FileId}`", true);
        }
    }

    protected virtual void FinalizeUnsuccessfulJob(T job)
    {
        // All three checks must pass: an entry exists, it is this same instance, and this call
        // removed it. For example, ClearState drops job A for path p and job B for p is then
        // submitted; when A fails, TryGetValue finds B, ReferenceEquals is false, so A is dropped
        // and B stays tracked.
        if (!JobsInProgress.TryGetValue(job.Path, out var foundJob) ||
            !ReferenceEquals(job, foundJob) ||
            !JobsInProgress.TryRemove(job.Path, out _))
        {
            return;
        }

        job.FinishWithStatus(JobStatus.Failure);
        _failureJobPool.Enqueue(job);
        _exceptionHandler.HandleAsDebug(job.Failure!, $"Job for `{job.FileId}` finished with failure.");
        _logger.LogInformation(
            "`{Type}` Id `{JobId}` for `{FileId}`, `{Path}` finished with failure - `{ExceptionName}`.",
            typeof(T).Name, job.Id, job.FileId, _pathHashConverter.GetHashedPath(job.Path), job.Failure!.GetBaseException().GetType().Name);
    }

    protected virtual void FinalizeSuccessfulJob(T job)
    {
        // Unlike the failure path, the entry for the path is removed without checking which
        // instance it holds.
        JobsInProgress.TryRemove(job.Path, out _);
        job.FinishWithStatus(JobStatus.Success);
        _logger.LogInformation("`{Type}` for `{Id}`, `{Path}` finished successfully.", typeof(T).Name, job.FileId, _pathHashConverter.GetHashedPath(job.Path));
    }
}
